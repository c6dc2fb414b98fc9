/*
 * Turns an argument array into key/value pairs held in a StringDictionary. Keys start with "-",
 * "--" or "/", or appear bare. A value comes from "key=value" or from the argument that follows a
 * key. A key left with no value is stored as "true". For every key, only the first value is kept.
 */
using System;

namespace Licensing.Common
{
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;
    /// <summary>
    /// This will parse CommandLineArguments
    /// Primary reference: MSDN
    /// </summary>
    public class CommandLineArgumentParser
    {
        /// <summary>
        /// StringDictionary compares keys without regard to case, so "/Mode" and "-mode" name the
        /// same entry.
        /// </summary>
        private StringDictionary CmdLineParams;

        /// <summary>
        /// Constructor
        /// This will parse the given command line arguments.
        /// </summary>
        /// <param name="arguments"></param>
        public CommandLineArgumentParser(string[] arguments)
        {
            CmdLineParams = new StringDictionary();
            // Creates Regular Expresseion
            Regex splitRegex = new Regex(@"=", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Matches one or two leading dashes or a slash. Split then returns an empty first
            // element and the rest of the argument, which is why element [1] is taken below.
            Regex commandLinePrefixRegex = new Regex(@"^-{1,2}|^/", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Matches starting with single or double quotes
            Regex quotedQuotesRegex = new Regex(@"^['""]*['""]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Matches ending with single or double quotes
            Regex quotedStringRegex = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Holds a key that is waiting for its value. The next plain argument supplies the
            // value, while another key or the end of the array turns it into the flag "true".
            string pendingParamName = null;

            foreach (string arg in arguments)
            {
                string currentArg = arg;
                if (commandLinePrefixRegex.IsMatch(arg))
                {
                    currentArg = commandLinePrefixRegex.Split(arg)[1];

                    string[] splitArgAndValue = splitRegex.Split(currentArg, 2);
                    // A new prefixed argument closes any pending key as a flag before handling
                    // itself. For example, "/a /b x" gives a="true" and b="x".
                    if (pendingParamName != null)
                    {
                        if (!CmdLineParams.ContainsKey(pendingParamName))
                        {
                            CmdLineParams.Add(pendingParamName, "true");
                        }
                        pendingParamName = null;
                    }
                    switch (splitArgAndValue.Length)
                    {
                        // Keys can be considered both flag and parameter
                        case 1:
                                // A prefixed key without "=" becomes pending, so it works as a
                                // flag or as a key whose value is the next argument.
                                pendingParamName = splitArgAndValue[0];
                                break;
                            case 2:
                            // "/a=b=c" gives key "a" and value "b=c", because the split is limited
                            // to two parts. As with flags, the first value given for a key is kept.
                            if (!CmdLineParams.ContainsKey(splitArgAndValue[0]))
                                CmdLineParams.Add(splitArgAndValue[0], splitArgAndValue[1]);
                            break;
                        default:
                            break;

                    }
                } 
                // Possible list of parameters - that is, json file. A value shorter than two
                // characters (such as "1") cannot be one, and IsMatch would throw for it.
                else if(currentArg.Length >= 2 && quotedQuotesRegex.IsMatch(currentArg, 2))
                {
                    // Arguments taken by this branch are stored only as the value of a pending
                    // key; with no pending key they are ignored.
                    if (pendingParamName != null)
                    {
                        if (!CmdLineParams.ContainsKey(pendingParamName))
                        {
                            quotedStringRegex.Replace(arg, @"$1");
                            CmdLineParams.Add(pendingParamName, arg);
                        }
                        pendingParamName = null;
                    }                
                }
                else
                {
                    // Plain arguments are split on the first "=" only, the same way as prefixed
                    // ones.
                    string[] splitArgAndValue = splitRegex.Split(currentArg, 2);
                    switch (splitArgAndValue.Length)
                    {
                        case 1:
                            // With a key pending, the plain word becomes its value with one
                            // surrounding quote stripped, so "'abc'" is stored as abc. Otherwise
                            // the word becomes a key, which lets "name value" pair up without a
                            // prefix.
                            if (pendingParamName != null)
                            {
                                if (!CmdLineParams.ContainsKey(pendingParamName))
                                {
                                    splitArgAndValue[0] = quotedStringRegex.Replace(splitArgAndValue[0], @"$1");
                                    CmdLineParams.Add(pendingParamName, splitArgAndValue[0]);
                                }
                                pendingParamName = null;
                            }
                            else
                            {
                                pendingParamName = splitArgAndValue[0];
                            }
                            break;
                        case 2:
                            // A bare "key=value" ends any pending key as "true" and then stores
                            // its own pair, again keeping the first value for a repeated key.
                            if (pendingParamName != null)
                            {
                                if (!CmdLineParams.ContainsKey(pendingParamName))
                                {
                                    CmdLineParams.Add(pendingParamName, "true");
                                }
                                pendingParamName = null;
                            }
                            if (!CmdLineParams.ContainsKey(splitArgAndValue[0]))
                                CmdLineParams.Add(splitArgAndValue[0], splitArgAndValue[1]);
                            break;
                        default:
                            break;

                    }
                }
            }
            // A key still pending at the end of the array is a trailing flag and gets "true".
            if (pendingParamName != null && !CmdLineParams.ContainsKey(pendingParamName))
            {
                CmdLineParams.Add(pendingParamName, "true");
            }
        }

        /// <summary>
        /// Returns null for a key that was never given.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (CmdLineParams[Param]);
            }
        }

        /// <summary>
        /// Counts distinct keys, case-insensitively, after duplicates have been discarded.
        /// </summary>
        public int Count
        {
            get
            {
                return CmdLineParams.Count;
            }
        }
    }
}
