using System;

namespace ApplicationProfiler.Model
{
    /// <summary>
    /// Raised for any invalid command line; Message returns the text passed in.
    /// </summary>
    public class ApplicationProfilerArgumentOutOfRangeException : System.Exception
	{
        string _s="";
        
        public ApplicationProfilerArgumentOutOfRangeException(string s)
		{
            _s = s;
        }

		public override string Message
		{
			get
			{
				return _s;
			}
		}
	}
}
