/*
 * Argument error whose Message is exactly the text passed to its constructor, kept in its own
 * field.
 */
using System;

namespace ApplicationProfiler.Model
{
    public class ApplicationProfilerArgumentOutOfRangeException : System.Exception
	{
        string _message="";
        
        public ApplicationProfilerArgumentOutOfRangeException(string message)
		{
            _message = message;
        }

		public override string Message
		{
			get
			{
				return _message;
			}
		}
	}
}
