/*
 * Runs an external executable or script and exchanges workflow variables with it as JSON. Execute
 * collects the requested Int, String and List variables, URL-encodes their JSON and puts it on the
 * command line, or in a temp file when it is too long, unless explicit arguments are given. It
 * then runs the process through RunProcess. The process output is parsed as a JSON object, and
 * values with matching names are written back into the variables. FindExecutableOnPath and
 * ScriptDir are helpers for locating programs and a script folder under the host directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using litsdk;
using litext;
using System.Windows.Forms;

namespace ScriptExecution
{
    internal class ScriptRunner
    {
        internal static string FindExecutableOnPath(string fileName)
        {
            // The machine-level value is used when set, and the process-level value only when the
            // machine value is null. The list is split on the platform path separator.
            string[] paths = (Environment.GetEnvironmentVariable(StringTable.Get(0), EnvironmentVariableTarget.Machine) ?? Environment.GetEnvironmentVariable(StringTable.Get(0))).Split(Path.PathSeparator);
            // The first directory in list order that contains the file wins. When there is no
            // match the result is an empty string, not null.
            for (int i = 0; i < paths.Length; i++)
            {
                string candidate = Path.Combine(paths[i], fileName);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return "";
        }

        //宿主目录下的脚本目录，没有就创建，以目录分隔符结尾
        internal static string ScriptDir(string folder)
        {
            // For example, base "C:\app\" with folder "py" gives "C:\app\py\". CreateDirectory
            // does nothing if the folder already exists.
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        //快捷执行
        internal static string RunProcess(string fileName, string workingDirectory, string arguments, ProcessWindowStyle windowStyle, Encoding outputEncoding)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(fileName, arguments);
            process.StartInfo.WindowStyle = windowStyle;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.StandardOutputEncoding = outputEncoding;
            process.Start();
            // Standard error is drained asynchronously while standard output is read
            // synchronously, so neither pipe can fill up and stall the child.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // Standard error is returned only when standard output is empty; otherwise it is
            // discarded.
            if (string.IsNullOrEmpty(output))
            {
                output = error.Result;
            }
            process.WaitForExit();
            return output;
        }

        //执行代码
        public static void Execute(ActivityContext context, string scriptFile, string exePath, List<string> varlist, string exeargs = "")
        {
            string encodedJson = "";
            //转到json
            List<Variable> variables = context.Variables.FindAll(f => varlist.Contains(f.Name));
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (var item in variables)
            {
                switch (item.VariableType)
                {
                    case VariableType.Int:
                        values.Add(item.Name, item.IntValue);
                        break;
                    case VariableType.String:
                        values.Add(item.Name, item.StrValue);
                        break;
                    case VariableType.List:
                        values.Add(item.Name, item.ListValue ?? new List<string>());
                        break;
                    default:
                        break;
                }
            }
            // URL-encoding turns quotes and spaces into escapes, so the JSON fits inside the
            // argument string.
            encodedJson = HttpUtility.UrlEncode(JsonConvert.SerializeObject(values), Encoding.UTF8);

            String tempfile = null;
            string jsonargs = "";
            // Non-empty exeargs replaces the whole generated argument, so no variable data is
            // sent, yet the output is still parsed and written back.
            if (exeargs=="")
            {
                jsonargs = string.Format(StringTable.Get(12)
                    , scriptFile);
                // For example, a 200-character prefix plus 29,900 encoded characters gives 30,100,
                // so the data goes to a file instead. This keeps the command line under the
                // Windows limit of 32,767 characters.
                if (jsonargs.Length + encodedJson.Length > 30000)
                {
                    tempfile = Path.GetTempFileName();
                    // The file is written without a BOM, so it starts directly with the encoded
                    // JSON.
                    File.WriteAllText(tempfile, encodedJson, new UTF8Encoding(false));
                    // The temp path takes the place of the data, inside the same wrapping strings.
                    jsonargs += StringTable.Get(26) + tempfile + StringTable.Get(34);
                }
                else
                {
                    jsonargs += StringTable.Get(26) + encodedJson + StringTable.Get(34);
                }
            }
            else
            {
                jsonargs = exeargs;
            }
            var result = RunProcess(exePath, "", jsonargs, ProcessWindowStyle.Hidden, Encoding.UTF8);
            Dictionary<string, object> resultValues = new Dictionary<string, object>();
            try
            {
                // The output must be one JSON object. Anything else, including standard error
                // text, ends up in the catch block.
                resultValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            }
            catch
            {
                //复制错误信息到剪贴板
                Clipboard.SetText(StringTable.Get(34) + exePath + StringTable.Get(40) + jsonargs);
                throw new Exception(StringTable.Get(48) + result + StringTable.Get(66) + exePath + StringTable.Get(40) + jsonargs);
            }
            // Deletion errors are ignored so that they cannot hide a successful run.
            try
            {
                if (tempfile != null && File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
            }
            catch { }
            //转为变量
            foreach (var item in variables)
            {
                // Variables missing from the result keep their previous values.
                if (resultValues.ContainsKey(item.Name))
                {
                    switch (item.VariableType)
                    {
                        case VariableType.Int:
                            // Json.NET gives long or double here. Convert.ToInt32 rounds a double
                            // to the nearest even integer, so 3.6 becomes 4 and 2.5 becomes 2.
                            item.IntValue = Convert.ToInt32(resultValues[item.Name]);
                            break;
                        case VariableType.String:
                            item.StrValue = resultValues[item.Name].ToString();
                            break;
                        case VariableType.List:
                            // A non-array value leaves the list unchanged. Each element is
                            // formatted with its string form, so ["a",1] becomes "a" and "1".
                            if (!(resultValues[item.Name] is JArray list)) break;
                            List<string> listValue = new List<string>();
                            foreach (var element in list)
                            {
                                listValue.Add($"{element}");
                            }
                            item.ListValue = listValue;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
