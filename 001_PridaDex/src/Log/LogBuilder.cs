/*
 * Builds one plain-text crash report for the exception held in ExceptionData and appends it to the
 * on-disk log. GenerateLogEnties first loads the existing LogFile. If the matching option is set,
 * it starts a fresh file when the version stored in the newest entry differs from the running
 * program's version. It then fills a LogItem with caption/value pairs taken from SystemInfo, each
 * gated by a per-field show option, and flattens the exception chain into call-stack rows; when
 * the option is set it also collects loaded modules and running processes. getGridSection renders
 * each table as an ASCII grid, and the general fields, call stack and optional tables are joined
 * in that order, appended under the configured retention limit, saved, and stored back on
 * exceptData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using PridaDex.Exceptions;
using PridaDex.Options;

namespace PridaDex.Log
{
    /// <summary>
    /// Static helper whose only state is the cached line separator; all report assembly happens in
    /// GenerateLogEnties, which calls getGridSection once per table.
    /// </summary>
    internal class LogBuilder
    {
        /// <summary>
        /// Every line the grids emit ends with this separator, and LogFile splits and searches
        /// entries on runs of the same separator, so both classes must use the same value.
        /// </summary>
        private static readonly string _new_line = Environment.NewLine;

        /// <summary>
        /// Renders a titled ASCII table in which each column is as wide as its longest header or
        /// cell and every cell starts with '|'. A row with exactly one element is drawn as a
        /// full-width banner framed by dashed lines, and null rows are skipped. For example,
        /// headers A and Name with one row {xyz, b} give widths 3 and 4, a line width of
        /// (3+1)+(4+1)+1 = 10, borders of ten dashes, and the data line |xyz|b   |.
        /// </summary>
        private static string getGridSection(string name, string[] columnsHeader, string[][] data)
        {
            string result = "";

            result = result + name + ":" + _new_line;
            // colSizes is indexed by header position, so a multi-cell row with more cells than
            // there are headers would index past it; rows are built to match their header arrays
            // exactly.
            int[] colSizes = new int[columnsHeader.Length];

            int col;

            // Default column sizes
            for (col = 0; col < columnsHeader.Length; col++)
            {
                colSizes[col] = columnsHeader[col].Length;
            }

            int row;

            // Max column sizes
            for (row = 0; row < data.Length; row++)
            {
                if (data[row] != null)
                {
                    // Single-element rows are banners that span the whole table, so they never
                    // widen a column even when their text is long.
                    if (data[row].Length != 1)
                    {
                        for (col = 0; col < data[row].Length; col++)
                        {
                            // Each cell is read through Length, so no cell may be null; the
                            // callers replace null module and process values with empty strings
                            // for this reason.
                            if (data[row][col].Length > colSizes[col])
                            {
                                colSizes[col] = data[row][col].Length;
                            }
                        }
                    }
                }
            }

            // sum is the full line width: each column plus its leading '|', then one more for the
            // closing '|'.
            int sum = 0;
            for (col = 0; col < columnsHeader.Length; col++)
            {
                sum += colSizes[col] + 1;
            }

            sum++;

            int i;

            //Write header top line
            for (i = 0; i < sum; i++)
            {
                result += "-";
            }

            result += _new_line;

            //Write columnsHeader
            int j;
            for (col = 0; col < columnsHeader.Length; col++)
            {
                result = result + "|" + columnsHeader[col];
                // Headers are left-aligned and padded with spaces up to the column width, so each
                // header segment has the same width as the data cells beneath it.
                for (j = columnsHeader[col].Length; j < colSizes[col]; j++)
                {
                    result += " ";
                }
            }

            result = result + "|" + _new_line;

            //Write header bottom line
            for (i = 0; i < sum; i++)
            {
                result += "-";
            }

            result += _new_line;

            int l, m;

            //Write data
            for (row = 0; row < data.Length; row++)
            {
                if (data[row] != null)
                {
                    if (data[row].Length == 1)
                    {
                        // The dashed banner frame is '|' padded with '-' to sum-1 characters plus
                        // a closing '|', which is exactly sum wide. The text line is padded to
                        // sum-2 so that, with its two bars, it also fills sum. PadRight never
                        // truncates, so text longer than sum-2 extends past the frame.
                        result = result + "|".PadRight(sum - 1, '-') + "|" + _new_line;
                        result += "|" + data[row][0].PadRight(sum - 2, ' ') + "|" + _new_line;
                        result = result + "|".PadRight(sum - 1, '-') + "|" + _new_line;
                    }
                    else
                    {
                        for (col = 0; col < data[row].Length; col++)
                        {
                            result = result + "|" + data[row][col];
                            // Cells are left-aligned by appending spaces up to the column width
                            // computed in the first pass.
                            for (l = data[row][col].Length; l < colSizes[col]; l++)
                            {
                                result += " ";
                            }
                        }

                        result = result + "|" + _new_line;
                    }
                }
            }


            //Write final line
            for (m = 0; m < sum; m++)
            {
                result += "-";
            }

            // The bottom border is followed by a blank line, so grids joined one after another are
            // separated by an empty line.
            result = result + _new_line + _new_line;

            return result;
        }

        /// <summary>
        /// Generate log entries from some specific vars of the class.
        /// </summary>
        public static void GenerateLogEnties(ref ExceptionData exceptData)
        {
            // The options supply the log file name, the captions, which fields are shown, the log
            // flags and the retention count used when appending.
            NorteRenOptions options = exceptData.InData.Options;
            Exception exception = exceptData.InData.Error;

            // Existing entries are loaded first so that the new report is added after them rather
            // than replacing the file.
            var file = new LogFile(options.LogFileName());

            //Delete old log file at version change
            if ((exceptData.InData.Options.LogOptions & LogOptions.loDeleteLogAtVersionChange) != 0)
            {
                string version = SystemInfo.GetProgramVersion();
                // Reads the field with id 1.3 from the newest entry and compares it with the
                // running version. With an empty log, Count - 1 is -1 and GetItemValue returns
                // null, which differs from any version string, so an empty log also goes through
                // the delete-and-reload path.
                string logVersion = file.GetItemValue("1.3", file.Count - 1);
                if (version != logVersion)
                {
                    // After the delete, the reload finds no file, so the new LogFile is empty and
                    // this report becomes the only entry.
                    File.Delete(options.LogFileName());
                    file = new LogFile(options.LogFileName());
                }
            }

            // Application sections
            var application = new LogItem(0);
            // The report body is a sequence of headers, each followed by caption/value items. The
            // third argument to AddItem is that field's show option read from options, and
            // captions come from GetCustomText, so both are configurable per field.
            application.AddHeader(options.GetCustomText(MessageType.mtLog_AppHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppStartDate), SystemInfo.GetProgramStartTime().ToString(), 
                                options.GetShowOption(ShowOption.soAppStartDate));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppName), SystemInfo.GetProgramName(), 
                                options.GetShowOption(ShowOption.soAppName));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppVersionNumber), SystemInfo.GetProgramVersion(), 
                                options.GetShowOption(ShowOption.soAppVersionNumber));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppParameters), SystemInfo.GetProgramParameters(), 
                                options.GetShowOption(ShowOption.soAppParameters));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppCompilationDate), SystemInfo.GetGMTDate(SystemInfo.GetProgramCompilationTime()),
                                options.GetShowOption(ShowOption.soAppCompilationDate));
            application.AddItem(options.GetCustomText(MessageType.mtLog_AppUpTime), SystemInfo.GetProgramUpTime().ToString(),
                                options.GetShowOption(ShowOption.soAppUpTime));

            // Exception
            application.AddHeader(options.GetCustomText(MessageType.mtLog_ExcHeader));
            // Besides the values read from the exception, the count, status and note fields start
            // as the literals 1, New and an empty string. LogFile.SetSingleLineItemValue can later
            // rewrite such single-line fields in place by their id.
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcDate), SystemInfo.GetExceptionTime(exception).ToString(), 
                                options.GetShowOption(ShowOption.soExcDate));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcAddress), SystemInfo.GetExceptionAddress(exception),
                                options.GetShowOption(ShowOption.soExcAddress));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcModuleName), SystemInfo.GetExceptionModuleName(exceptData),
                                options.GetShowOption(ShowOption.soExcModuleName));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcModuleVersion), SystemInfo.GetExceptionModuleVersion(exceptData), 
                                options.GetShowOption(ShowOption.soExcModuleVersion));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcType), SystemInfo.GetExceptionType(exceptData),
                                options.GetShowOption(ShowOption.soExcType));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcMessage), SystemInfo.GetExceptionMessage(exceptData),
                                options.GetShowOption(ShowOption.soExcMessage));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcID), exceptData.InData.BugID,
                                options.GetShowOption(ShowOption.soExcID));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcCount), "1",
                                options.GetShowOption(ShowOption.soExcCount));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcStatus), "New",
                                options.GetShowOption(ShowOption.soExcStatus));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ExcNote), "",
                                options.GetShowOption(ShowOption.soExcNote));


            application.AddHeader(options.GetCustomText(MessageType.mtLog_UserHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_UserID), SystemInfo.GetUserName(),
                                options.GetShowOption(ShowOption.soUserID));
            application.AddItem(options.GetCustomText(MessageType.mtLog_UserName), SystemInfo.GetUserId(),
                                options.GetShowOption(ShowOption.soUserName));
            // The user email is read from the UserEmail entry of an Advanced.xml file, whose
            // location is resolved through NorteRenMisc.GetRealFileName.
            var advancedFile = new XmlFileData(NorteRenMisc.GetRealFileName("Advanced.xml"));
            application.AddItem(options.GetCustomText(MessageType.mtLog_UserEmail), 
                                advancedFile["UserEmail"], options.GetShowOption(ShowOption.soUserEmail));
            application.AddItem(options.GetCustomText(MessageType.mtLog_UserCompany), SystemInfo.GetCompanyName(),
                                options.GetShowOption(ShowOption.soUserCompany));
            application.AddItem(options.GetCustomText(MessageType.mtLog_UserPrivileges), SystemInfo.GetUserRole(),
                                options.GetShowOption(ShowOption.soUserPrivileges));
            application.AddHeader(options.GetCustomText(MessageType.mtLog_ActCtrlsHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ActCtrlsFormClass), SystemInfo.GetActiveFormClass(),
                                options.GetShowOption(ShowOption.soActCtlsFormClass));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ActCtrlsFormText), SystemInfo.GetActiveFormText(),
                                options.GetShowOption(ShowOption.soActCtlsFormText));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ActCtrlsControlClass), SystemInfo.GetActiveControlName(),
                                options.GetShowOption(ShowOption.soActCtlsControlClass));
            application.AddItem(options.GetCustomText(MessageType.mtLog_ActCtrlsControlText), SystemInfo.GetActiveControlText(),
                                options.GetShowOption(ShowOption.soActCtlsControlText));
            application.AddHeader(options.GetCustomText(MessageType.mtLog_CmpHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpName), SystemInfo.GetMachineName(),
                                options.GetShowOption(ShowOption.soCmpName));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpTotalMemory), SystemInfo.GetTotalMemorySize().ToString(),
                                options.GetShowOption(ShowOption.soCmpTotalMemory));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpFreeMemory), SystemInfo.GetFreeMemorySize().ToString(),
                                options.GetShowOption(ShowOption.soCmpFreeMemory));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpTotalDisk), SystemInfo.GetTotalDriveSize().ToString(),
                                options.GetShowOption(ShowOption.soCmpTotalDisk));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpFreeDisk), SystemInfo.GetFreeDriveSize().ToString(),
                                options.GetShowOption(ShowOption.soCmpFreeDisk));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpSystemUpTime), SystemInfo.GetOsUptime(),
                                options.GetShowOption(ShowOption.soCmpSysUpTime));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpProcessor), SystemInfo.GetProcessorInfo(),
                                options.GetShowOption(ShowOption.soCmpProcessor));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpDisplayMode), SystemInfo.GetScreenSize(),
                                options.GetShowOption(ShowOption.soCmpDisplayMode));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpDisplayDPI), SystemInfo.GetScreenDpi(),
                                options.GetShowOption(ShowOption.soCmpDisplayDPI));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpVideoCard), "",
                                options.GetShowOption(ShowOption.soCmpVideoCard));
            application.AddItem(options.GetCustomText(MessageType.mtLog_CmpPrinter), SystemInfo.GetDefaultPrinter(),
                                options.GetShowOption(ShowOption.soCmpPrinter));
            application.AddHeader(options.GetCustomText(MessageType.mtLog_OSHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_OSType), SystemInfo.GetOsVersion(),
                                options.GetShowOption(ShowOption.soOSType));
            application.AddItem(options.GetCustomText(MessageType.mtLog_OSBuildN), SystemInfo.GetOsBuild(),
                                options.GetShowOption(ShowOption.soOSBuildN));
            application.AddItem(options.GetCustomText(MessageType.mtLog_OSUpdate), SystemInfo.GetOsServicePack(),
                                options.GetShowOption(ShowOption.soOSUpdate));
            application.AddItem(options.GetCustomText(MessageType.mtLog_OSLanguage), SystemInfo.GetOsLanguage(),
                                options.GetShowOption(ShowOption.soOSLanguage));
            application.AddItem(options.GetCustomText(MessageType.mtLog_OSCharset), SystemInfo.GetOsCharset(),
                                options.GetShowOption(ShowOption.soOSCharset));
            application.AddHeader(options.GetCustomText(MessageType.mtLog_NetHeader));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetIP), SystemInfo.GetIpAddresses().ToString(),
                                options.GetShowOption(ShowOption.soNetIP));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetSubmask), SystemInfo.GetIpSubMasks().ToString(),
                                options.GetShowOption(ShowOption.soNetSubmask));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetGateway), SystemInfo.GetGateWaysAddresses().ToString(),
                                options.GetShowOption(ShowOption.soNetGateway));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetDNS1), SystemInfo.GetDns1Addresses().ToString(),
                                options.GetShowOption(ShowOption.soNetDNS1));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetDNS2), SystemInfo.GetDns2Addresses().ToString(),
                                options.GetShowOption(ShowOption.soNetDNS2));
            application.AddItem(options.GetCustomText(MessageType.mtLog_NetDHCP), SystemInfo.GetDhcpEnabled().ToString(),
                                options.GetShowOption(ShowOption.soNetDHCP));

            // Call stack
            string[] columnsHeader =
            {
                options.GetCustomText(MessageType.mtCallStack_Address),
                options.GetCustomText(MessageType.mtCallStack_Name),
                options.GetCustomText(MessageType.mtCallStack_Unit),
                options.GetCustomText(MessageType.mtCallStack_Class),
                options.GetCustomText(MessageType.mtCallStack_Procedure),
                options.GetCustomText(MessageType.mtCallStack_Line)
            };

            // Each exception in the InnerException chain contributes one single-cell banner row
            // with its type and message, followed by one six-cell row per stack frame, which
            // matches the six call-stack headers above.
            var stackData = new List<string[]>();
            Exception exc = exceptData.InData.Error;
            while (exc != null)
            {
                // A one-element array is what makes getGridSection draw this row as a full-width
                // banner instead of a normal row.
                stackData.Add(new []{exc.GetType() + " - " + exc.Message.Trim()});

                // Passing true asks for file name, line and column for each frame; these are
                // filled only when debug symbols are available, and otherwise come back null or 0.
                var stackTrace = new StackTrace(exc, true);
                // GetFrames can return null, for example for an exception object that was never
                // thrown, and the frame loop is skipped in that case.
                if (stackTrace.GetFrames() != null)
                {
                    foreach (StackFrame frame in stackTrace.GetFrames())
                    {
                        MethodBase mb = frame.GetMethod();

                        string method = mb.Name;

                        string @namespace;
                        // Methods without a declaring type, such as module-level or dynamic
                        // methods, are labelled [External] instead of namespace.type.
                        if (mb.DeclaringType == null)
                        {
                            @namespace = "[External]";
                        }
                        else
                        {
                            @namespace = mb.DeclaringType.Namespace + "." + mb.DeclaringType.Name;
                        }

                        // Builds a readable signature such as Run(Int32 count, String name) from
                        // short parameter type names and parameter names, separated by commas.
                        ParameterInfo[] parameters = mb.GetParameters();
                        bool first = true;
                        method += "(";
                        foreach (ParameterInfo parameter in parameters)
                        {
                            if (!first)
                            {
                                method += ", ";
                            }

                            first = false;
                            method = method + parameter.ParameterType.Name + " " + parameter.Name;
                        }

                        method += ")";

                        var fileName = Path.GetFileName(frame.GetFileName());

                        // Without symbol information, the fallback is the module's full path,
                        // keeping only the text after the last backslash; for example
                        // C:\app\Lib.dll yields Lib.dll. A path without a backslash does not
                        // match, so the cell becomes an empty string.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = mb.Module.FullyQualifiedName;
                            if (fileName != null)
                            {
                                fileName = Regex.Match(fileName, @".+\\(.+)").Groups[1].Value;
                            }
                        }

                        int line = frame.GetFileLineNumber();
                        var lineStr = line.ToString();

                        int col = frame.GetFileColumnNumber();
                        var colStr = col.ToString();

                        // The module cell uses the exception's Source for every frame of that
                        // exception. Only an empty Source, not a null one, falls back to the app
                        // domain name, which is cut at the first ", " if one is present.
                        string module = exc.Source;
                        if (module == "")
                        {
                            module = Path.GetFileName(AppDomain.CurrentDomain.FriendlyName);
                            int index = module.IndexOf(", ");
                            if (index >= 0)
                            {
                                module = module.Remove(index, module.Length - index);
                            }
                        }

                        // The cell order must match columnsHeader: the IL offset as eight hex
                        // digits, module, file, declaring type, method signature, and then
                        // line[column].
                        string[] stackItem =
                        {
                            frame.GetILOffset().ToString("X8"),
                            module,
                            fileName,
                            @namespace,
                            method,
                            lineStr != "0" ? lineStr + "[" + colStr + "]" : ""
                        };

                        stackData.Add(stackItem);
                    }
                }

                exc = exc.InnerException;
            }

            // This stays empty unless saving modules and processes is enabled, in which case it
            // holds both extra grids.
            string section2 = "";
            if ((exceptData.InData.Options.LogOptions & LogOptions.loSaveModulesAndProcessesSections) != 0)
            {
                // Modules
                string[] modulesColumnsHeader =
                {
                    options.GetCustomText(MessageType.mtModules_Handle),
                    options.GetCustomText(MessageType.mtModules_Name),
                    options.GetCustomText(MessageType.mtModules_Description),
                    options.GetCustomText(MessageType.mtModules_Version),
                    options.GetCustomText(MessageType.mtModules_Size),
                    options.GetCustomText(MessageType.mtModules_LastModified),
                    options.GetCustomText(MessageType.mtModules_Path)
                };

                ProcessModuleCollection modules = SystemInfo.GetLoadedModulesInfo();
                // The array is sized from the collection, so each loaded module gets exactly one
                // seven-cell row, matching the seven module headers.
                var modulesData = new string[modules.Count][];
                int current = 0;
                foreach (ProcessModule module in modules)
                {
                    modulesData[current] = new string[7];
                    modulesData[current][0] = module.BaseAddress.ToString();
                    modulesData[current][1] = module.ModuleName;

                    if (module.FileVersionInfo != null)
                    {
                        // FileDescription and FileVersion can be null; they are turned into empty
                        // strings because getGridSection reads the Length of every cell.
                        modulesData[current][2] = module.FileVersionInfo.FileDescription;
                        if (modulesData[current][2] == null)
                        {
                            modulesData[current][2] = "";
                        }

                        modulesData[current][3] = module.FileVersionInfo.FileVersion;
                        if (modulesData[current][3] == null)
                        {
                            modulesData[current][3] = "";
                        }

                        // Keeps only the text before the last " (", so 10.0.1 (build info) becomes
                        // 10.0.1. A value whose "(" has no preceding space does not match and
                        // becomes empty.
                        if (modulesData[current][3].Contains("("))
                        {
                            modulesData[current][3] = Regex.Match(modulesData[current][3], @"(.+) \(").Groups[1].Value;
                        }
                    }
                    else
                    {
                        modulesData[current][2] = "";
                        modulesData[current][3] = "";
                    }

                    modulesData[current][4] = module.ModuleMemorySize.ToString();

                    modulesData[current][5] = File.GetLastWriteTime(module.FileVersionInfo.FileName).ToString();

                    modulesData[current][6] = module.FileName;

                    current++;
                }

                // Processes
                string[] processesColumnsHeader =
                {
                    options.GetCustomText(MessageType.mtProcesses_ID),
                    options.GetCustomText(MessageType.mtProcesses_Name),
                    options.GetCustomText(MessageType.mtProcesses_Description),
                    options.GetCustomText(MessageType.mtProcesses_Version),
                    options.GetCustomText(MessageType.mtProcesses_Memory),
                    options.GetCustomText(MessageType.mtProcesses_Priority),
                    options.GetCustomText(MessageType.mtProcesses_Threads),
                    options.GetCustomText(MessageType.mtProcesses_Path)
                };
                Process[] processes = SystemInfo.GetProcessesInfo();
                var processesData = new string[processes.Length][];
                current = 0;
                foreach (Process process in processes)
                {
                    // Every cell starts as an empty string, so a cell stays usable by the grid
                    // even when its MainModule lookup is skipped or fails.
                    processesData[current] = new[] { "", "", "", "", "", "", "", "" };

                    processesData[current][0] = process.Id.ToString();
                    processesData[current][1] = process.ProcessName;

                    // Reading MainModule throws for processes that the current process may not
                    // inspect. Each of the three lookups is guarded separately and leaves an empty
                    // cell on failure, so one failing lookup does not blank the others.
                    try
                    {
                        if (process.MainModule != null)
                        {
                            processesData[current][2] = process.MainModule.FileVersionInfo.FileDescription ?? "";
                        }
                    }
                    catch
                    {
                        processesData[current][2] = "";
                    }

                    try
                    {
                        if (process.MainModule != null)
                        {
                            processesData[current][3] = process.MainModule.FileVersionInfo.FileVersion ?? "";
                        }
                    }
                    catch
                    {
                        processesData[current][3] = "";
                    }

                    // If MainModule was null, cell 3 keeps its empty default here.
                    if (processesData[current][3].Contains("("))
                    {
                        processesData[current][3] = Regex.Match(processesData[current][3], @"(.+) \(").Groups[1].Value;
                    }

                    processesData[current][4] = process.WorkingSet64.ToString();

                    // Only base priorities 8, 13 and 24 get their own names; every other value,
                    // such as 4 or 6, is shown as Idle.
                    switch (process.BasePriority)
                    {
                        case 8:
                            processesData[current][5] = "Normal";
                            break;
                        case 13:
                            processesData[current][5] = "High";
                            break;
                        case 24:
                            processesData[current][5] = "Real Time";
                            break;
                        default:
                            processesData[current][5] = "Idle";
                            break;
                    }

                    processesData[current][6] = process.Threads.Count.ToString();

                    try
                    {
                        if (process.MainModule != null)
                        {
                            processesData[current][7] = process.MainModule.FileName ?? "";
                        }
                    }
                    catch
                    {
                        processesData[current][7] = "";
                    }

                    current++;
                }

                // The modules grid is placed first, followed by the processes grid.
                section2 = getGridSection(options.GetCustomText(MessageType.mtDialog_ModulesHeader), modulesColumnsHeader, modulesData) +
                           getGridSection(options.GetCustomText(MessageType.mtDialog_ProcessesHeader), processesColumnsHeader, processesData);
            }

            // The call-stack grid is built after the optional tables, but in the final text it
            // comes before them.
            string section1 = getGridSection(options.GetCustomText(MessageType.mtDialog_CallStackHeader),
                                             columnsHeader, stackData.ToArray());

            // Entry layout is the general sections, a blank line, the call stack, and then any
            // modules and processes grids. LogFile recognises entries by the grid borders and
            // finds the end of the general part as the text before the first grid, so this order
            // has to be kept.
            string textToSave = application.Value + _new_line + section1 + section2;

            // When the retention count is not -1, Append first drops the oldest entries so that at
            // most that many remain after this one is added; Save then rewrites the whole file.
            file.Append(textToSave, options.ErrorsNumberToSave);
            file.Save();

            // The caller reads the updated log, including the new entry, from exceptData.
            exceptData.InData.Log = file;
        }
    }
}
