/*
 * Parses command-line options into nullable settings, where null means the option was not given.
 * Parse walks the array once and matches option names without case, each with a leading - or /.
 * Flags take one slot; value options also take the next token and check its format, range or path
 * as they read it. Help and reset end parsing at once. Validate is a separate step that Parse does
 * not call: it checks which options must appear together and drops start settings when there is
 * neither an executable nor a configuration file. ResetAutomatedArguments later clears the
 * automation settings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ApplicationProfiler.Model
{
    public class Arguments
    {
        /// <summary>
        /// Help and Reset are only ever set to true, and stay null otherwise.
        /// </summary>
        private bool? _reset = null;

        private bool? _help = null;

        /// <summary>
        /// Optimization levels hold 0 to 10; Deep, Hklm and the exclusion and icon switches hold
        /// only 0 or 1.
        /// </summary>
        private int? _fileOpt = null;
        private int? _regOpt = null;
        private int? _deep = null;
        private int? _hklm = null;
        private int? _fileExcl = null;
        private int? _regExcl = null;
        private int? _autoExcl = null;
        private int? _saveIcon = null;

        private string _defaultPath = null;
        private string _exePath = null;

        /// <summary>
        /// Set true by /SelectExe; Validate requires it to be paired with /FlexConfig and not with
        /// /Exe.
        /// </summary>
        private bool? _selectEXE = null;

        string _flexConfig = null;        
        string _startInPath = null;
        string _loadProject = null;
        string _saveProject = null;

        /// <summary>
        /// Holds one entry per /Parameter in command-line order.
        /// </summary>
        List<string> _parameters = new List<string>();
        
        /// <summary>
        /// PreDef and ShowResult are flags stored as 1 when present.
        /// </summary>
        int? _preDef=null;
        int? _showResult=null;

        /// <summary>
        /// Both stay null when the given number is zero or negative, even though it parsed.
        /// </summary>
        int? _autoCloseTimeout=null;
        int? _autoCloseRetry = null;

        public bool? Reset
        {
            get
            {
                return _reset;
            }
        }

        public bool? Help
        {
            get
            {
                return _help;
            }
        }

        public int? FileOptimizationLevel
        {
            get
            {
                return _fileOpt;
            }
        }

        public int? RegistryOptimizationLevel
        {
            get
            {
                return _regOpt;
            }
        }

        public int? Deep
        {
            get
            {
                return _deep;
            }
        }

        public int? Hklm
        {
            get
            {
                return _hklm;
            }
        }

        public int? FileExcl
        {
            get
            {
                return _fileExcl;
            }
        }

        public int? RegExcl
        {
            get
            {
                return _regExcl;
            }
        }

        public int? AutoExcl
        {
            get
            {
                return _autoExcl;
            }
        }

        public int? SaveIcon
        {
            get
            {
                return _saveIcon;
            }
        }


        public string DefaultPath
        {
            get
            {
                return _defaultPath;
            }
        }

        public string ExePath
        {
            get
            {
                return _exePath;
            }
        }

        public bool? selectEXE
        {
            get
            {
                return _selectEXE;
            }
        }

        public string FlexConfig
        {
            get
            {
                return _flexConfig;
            }

            // This is the only setting with a public setter, so callers can replace the
            // configuration path after parsing, bypassing the Parse checks.
            set
            {
                _flexConfig = value;
            }
        }

        public string StartInPath
        {
            get
            {
                return _startInPath;
            }
        }

        public string LoadProject
        {
            get
            {
                return _loadProject;
            }
        }


        public string SaveProject
        {
            get
            {
                return _saveProject;
            }
        }

        public List<string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public int? PreDef
        {
            get
            {
                return _preDef;
            }
        }

        public int? ShowResult
        {
            get
            {
                return _showResult;
            }
        }

        public int? AutoCloseTimeout
        {
            get
            {
                return _autoCloseTimeout;
            }
        }

        public int? AutoCloseRetry
        {
            get
            {
                return _autoCloseRetry;
            }
        }

        /// <summary>
        /// Clears the executable, start-in, project, configuration, select and auto-close settings;
        /// levels, exclusions, DefaultPath, Parameters and PreDef are kept.
        /// </summary>
        public void ResetAutomatedArguments()
        {
            _autoCloseRetry = null;
            _autoCloseTimeout = null;
            _showResult = null;
            _saveProject = null;
            _loadProject = null;
            _startInPath = null;
            _exePath = null;
            _flexConfig = null;
            _selectEXE = null;
        }

        /// <summary>
        /// A repeated value option overwrites the earlier one, so the last wins, except /Parameter,
        /// which accumulates. Example: /FileOpt 3 /fileopt 7 leaves 7.
        /// </summary>
        public static Arguments Parse(string[] args)
        {
            Arguments argsT = new Arguments();

            int i=0;            

            while (i<args.Length)
            {
                // Lowercasing makes matching case-insensitive; error messages still show the token
                // as typed.
                string argName = args[i].ToLower();

                switch (argName)
                {
                    case "-noscale" : //hidden parameter
                    case "/noscale" : //hidden parameter
                        i += 1;
                        continue;

                    case "-help":
                    case "/help":
                    case "-?":
                    case "/?":
                        // Returns before reading later tokens and before the AutoCloseRetry check,
                        // so /? /bogus still succeeds.
                        argsT._help = true;
                        return argsT;                        

                    case "-reset":
                    case "/reset":
                        argsT._reset = true;
                        return argsT;                        

                    case "-fileopt":
                    case "/fileopt":
                        {
                            // The next token is taken as the value even if it is another option
                            // name; a missing value throws from GetNextArgument.
                            string strFileOpt = GetNextArgument(args, i);
                            // Format and overflow errors from Int32.Parse and the range check all
                            // produce the same message; -1, 11 and abc each give it.
                            try
                            {
                                argsT._fileOpt = Int32.Parse(strFileOpt);
                                if (argsT._fileOpt < 0 || argsT._fileOpt > 10)
                                {
                                    throw new ArgumentException();
                                }
                            }
                            catch (Exception)
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /FileOpt: must be between 0 and 10.");
                            }
                        }
                        break;

                    case "-regopt":
                    case "/regopt":
                        {
                            string strRegOpt = GetNextArgument(args, i);
                            try
                            {
                                argsT._regOpt = Int32.Parse(strRegOpt);
                                if (argsT._regOpt < 0 || argsT._regOpt > 10)
                                {
                                    throw new ArgumentException();
                                }
                            }
                            catch (Exception)
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /RegOpt: must be between 0 and 10.");
                            }
                        }
                        break;

                    case "-deep":
                    case "/deep":
                        {
                            string strDeep = GetNextArgument(args, i);

                            // Only the exact strings 0 and 1 pass; 01, +1 or true are rejected.
                            if (strDeep == "0")
                            {
                                argsT._deep = 0;
                            }
                            else if (strDeep == "1")
                            {
                                argsT._deep = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /Deep: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-hklm":
                    case "/hklm":
                        {
                            string strHklm = GetNextArgument(args, i);
                            if (strHklm == "0")
                            {
                                argsT._hklm = 0;
                            }
                            else if (strHklm == "1")
                            {
                                argsT._hklm = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /HKLM: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-fileexcl":
                    case "/fileexcl":
                        {
                            string strFileExcl = GetNextArgument(args, i);
                            if (strFileExcl == "0")
                            {
                                argsT._fileExcl = 0;
                            }
                            else if (strFileExcl == "1")
                            {
                                argsT._fileExcl = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /FileExcl: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-regexcl":
                    case "/regexcl":
                        {
                            string strRegExcl =  GetNextArgument(args, i);
                            if (strRegExcl == "0")
                            {
                                argsT._regExcl = 0;
                            }
                            else if (strRegExcl == "1")
                            {
                                argsT._regExcl = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /RegExcl: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-autoexcl":
                    case "/autoexcl":
                        {
                            string strAutoExcl = GetNextArgument(args, i);
                            if (strAutoExcl == "0")
                            {
                                argsT._autoExcl = 0;
                            }
                            else if (strAutoExcl == "1")
                            {
                                argsT._autoExcl = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /AutoExcl: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-saveicon":
                    case "/saveicon":
                        {
                            string strSaveIcon = GetNextArgument(args, i);
                            if (strSaveIcon == "0")
                            {
                                argsT._saveIcon = 0;
                            }
                            else if (strSaveIcon == "1")
                            {
                                argsT._saveIcon = 1;
                            }
                            else
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /SaveIcon: must be 0 or 1.");
                            }
                        }
                        break;

                    case "-defaultpath":
                    case "/defaultpath":
                        {
                            string strDefaultPath = GetNextArgument(args, i);
                            argsT._defaultPath = strDefaultPath;

                            // The directory must already exist at parse time.
                            if (!Directory.Exists(argsT._defaultPath))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /DefaultPath: directory '" + argsT._defaultPath + "' does not exist.");                             
                            }
                        }
                        break;

                    case "-exe":
                    case "/exe":
                        {
                            string strExePath = GetNextArgument(args, i);
                            argsT._exePath = strExePath;

                            if (!File.Exists(argsT._exePath))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /Exe: file '" + argsT._exePath + "' does not exist.");                                

                            }

                        }
                        break;

                    case "-flexconfig":
                    case "/flexconfig":
                        {
                            string strFlexConfig = GetNextArgument(args, i);
                            argsT._flexConfig = strFlexConfig;

                            // The configuration file itself need not exist, but the path must not
                            // name an existing directory and its parent must exist. A bare name
                            // like cfg.xml has an empty directory part, which Directory.Exists
                            // rejects, so it throws.
                            if (Directory.Exists(argsT._flexConfig))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /FlexConfig: argument '" + argsT._flexConfig + "' must refer to a file");                                
                            }

                            if (!Directory.Exists(Path.GetDirectoryName(argsT._flexConfig)))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /FlexConfig: directory '" + Path.GetDirectoryName(argsT._flexConfig) + "' does not exist");
                            }

                        }

                        break;

                    case "-startin":
                    case "/startin":
                        {
                            string strStartIn = GetNextArgument(args, i);
                            argsT._startInPath = strStartIn;

                            if (!Directory.Exists(argsT._startInPath))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /StartIn: directory '" + argsT._startInPath + "' does not exist");                                
                            }
                        }
                        break;

                    case "-loadproject":
                    case "/loadproject":
                        {
                            string strLoadProject = GetNextArgument(args, i);
                            argsT._loadProject = strLoadProject;

                            // Unlike /SaveProject, the project file itself must already exist.
                            if (!File.Exists(argsT._loadProject))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /LoadProject: file '" + argsT.LoadProject + "' does not exist");                                
                            }
                        }
                        break;

                    case "-saveproject":
                    case "/saveproject":
                        {
                            string strSaveProject = GetNextArgument(args, i);
                            argsT._saveProject = strSaveProject;

                            // Same parent-folder rule as /FlexConfig: C:\out\p.xml needs C:\out to
                            // exist, and a bare file name is rejected.
                            if (!Directory.Exists(Path.GetDirectoryName(argsT._saveProject)))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("Invalid command line parameter /SaveProject: directory '" + Path.GetDirectoryName(argsT._saveProject) + "' does not exist");
                            }
                        }
                        break;

                    case "-parameter":
                    case "/parameter":
                        {
                            string strParameter = GetNextArgument(args, i);
                            argsT._parameters.Add(strParameter);

                            // Skips the option and its value and continues, the same two slots the
                            // shared step at the loop end would skip.
                            i += 2;

                            continue;
                        }

                    case "-predef":
                    case "/predef":
                        {
                            // Flags take no value, so only one slot is skipped, and the following
                            // token is parsed as the next option.
                            argsT._preDef = 1;
                            i += 1;
                            continue;
                        }

                    case "-showresult":
                    case "/showresult":
                        {
                            argsT._showResult = 1;
                            i += 1;
                            continue;
                        }

                    case "-autoclosetimeout":
                    case "/autoclosetimeout":
                        
                        {
                            string attribValue = GetNextArgument(args, i);
                            int timeout = 0;
                            // Non-numeric text throws, but zero or a negative number is accepted
                            // and leaves the timeout null.
                            if (!int.TryParse(attribValue, out timeout))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("AutoCloseTimeout must be numeric");                                
                            }
                            if (timeout > 0)
                            {
                                argsT._autoCloseTimeout = timeout;                            
                            }
                        }
                        // Cases that continue must advance by 2 themselves, because the shared
                        // increment after the switch is skipped.
                        i += 2;
                        continue;

                    case "-selectexe":
                    case "/selectexe":
                        
                        {
                            argsT._selectEXE = true;
                        }
                        i += 1;
                        continue;

                    case "-autocloseretry":
                    case "/autocloseretry":

                        {
                            string attribValue = GetNextArgument(args, i);
                            int value=0;
                            if (!int.TryParse(attribValue, out value))
                            {
                                throw new ApplicationProfilerArgumentOutOfRangeException("AutoCloseRetry must be numeric");
                            }
                            if (value > 0)
                            {
                                argsT._autoCloseRetry = value;
                            }
                        }
                        i += 2;
                        continue;

                    default:
                        // Any token not matched above throws, including a stray value such as an
                        // extra word after a flag.
                        throw new ApplicationProfilerArgumentOutOfRangeException("Unknown command line parameter '"+args[i]+"'.");                        
                }

                // Shared step for cases that end in break: skips the option name and its value.
                i += 2;    
            }

            // Checked after the loop, so option order does not matter. Example: /AutoCloseRetry 3
            // /AutoCloseTimeout 0 leaves the timeout null, so this throws.
            if (argsT.AutoCloseRetry != null)
            {
                if (argsT.AutoCloseTimeout == null)
                {
                    throw new ApplicationProfilerArgumentOutOfRangeException("Having AutoCloseRetry argument without AutoCloseTimeout is prohibited");
                }
            }
            return argsT;
        }

        /// <summary>
        /// Returns the token after position i, or throws when the option is the last token and no
        /// value follows.
        /// </summary>
        private static string GetNextArgument(string[] args, int i)
        {
            if (i < args.Length - 1)
            {
                return args[i + 1];
            }
            else
            {
                throw new ApplicationProfilerArgumentOutOfRangeException("Can not get argument for command line parameter '" + args[i] + "'");                
            }
        }

        /// <summary>
        /// Enforces pairings: /Exe needs /FlexConfig; /FlexConfig needs /Exe or /SelectExe;
        /// /SelectExe excludes /Exe and needs /FlexConfig; /SaveProject needs both /Exe and
        /// /FlexConfig.
        /// </summary>
        public static void Validate(Arguments a)
        {
            // consistency check
            if (!string.IsNullOrEmpty(a._exePath) && string.IsNullOrEmpty(a._flexConfig))
            {
                throw new ApplicationProfilerArgumentOutOfRangeException("/FlexConfig command line parameter is mandatory when /Exe is specified.");                
            }
            if (!string.IsNullOrEmpty(a._flexConfig)  && string.IsNullOrEmpty(a._exePath))
            {
                // The comparison treats both null and false as not selected.
                if (a.selectEXE != true) 
                {                
                    throw new ApplicationProfilerArgumentOutOfRangeException("Either /Exe or /SelectExe command line parameter is mandatory when /FlexConfig is specified.");
                }
            }

            if (a.selectEXE == true)
            { 
                if (!string.IsNullOrEmpty(a._exePath))
                {                
                    throw new ApplicationProfilerArgumentOutOfRangeException("/SelectExe command line parameter is not valid when /Exe is specified.");
                }

                if (string.IsNullOrEmpty(a._flexConfig))
                {                
                    throw new ApplicationProfilerArgumentOutOfRangeException("/FlexConfig command line parameter is mandatory when /SelectExe is specified.");
                }
            }
            
            if (!string.IsNullOrEmpty(a._saveProject))
            {
                if (string.IsNullOrEmpty(a._exePath))
                {
                    throw new ApplicationProfilerArgumentOutOfRangeException("/Exe command line parameter is mandatory when /SaveProject is specified.");
                }

                if (string.IsNullOrEmpty(a._flexConfig))
                {
                    throw new ApplicationProfilerArgumentOutOfRangeException("/FlexConfig command line parameter is mandatory when /SaveProject is specified.");
                }
            }

            // With neither an executable nor a configuration file, the start path, parameters,
            // PreDef and ShowResult are cleared in place without an error.
            if (string.IsNullOrEmpty(a._exePath) && string.IsNullOrEmpty(a._flexConfig))
            {
                a._startInPath = null;
                a._parameters.Clear();
                a._preDef = null;
                a._showResult = null;
            }
        }
    }
}
