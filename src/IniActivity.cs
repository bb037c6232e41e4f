/*
 * Reads keys of an INI file into process variables, or writes variables into it, with one
 * IniConfig row per key. Execute loads the whole file as a list of lines, then, for each row in
 * order, finds the section and key by case-insensitive scans in FindSection and FindKey. When
 * reading, it parses the value into the variable by its type. When writing, it replaces or inserts
 * a "key=value" line and appends any section that is missing. The whole list is written back once,
 * after every row, so later rows see lines added by earlier ones.
 */
using IniActivityPlugin;
using litsdk;
using System;
using System.Collections.Generic;
using System.IO;

namespace litext
{
    //一行配置：INI的配置段、配置项和对应的流程变量
    public class IniConfig
    {
        public string Section { get; set; }

        public string Key { get; set; }

        public string VarName { get; set; }
    }

    [ActivityInfo(Name = "读写INI文件")]
    public class IniActivity : ProcessActivity
    {
        private string name;

        //INI文件路径，可含变量
        public string IniFile;

        //true：读INI到变量；false：把变量写入INI
        public bool ReadIni;

        /// <summary>
        /// An empty list reads nothing; in write mode the file is still rewritten, and created if
        /// it is missing.
        /// </summary>
        public List<IniConfig> IniConfigs;

        public IniActivity()
        {
            name = "读写INI文件";
            IniFile = "";
            ReadIni = true;
            IniConfigs = new List<IniConfig>();
        }

        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public override ActivityGroup Group => ActivityGroup.Code;

        public override void Execute(ActivityContext context)
        {
            // Variable references in the path are resolved on each run, so IniFile can depend on
            // process variables.
            string file = context.ReplaceVar(IniFile);
            // Reading needs the file, and File.ReadAllLines throws if it is absent; writing to a
            // missing file starts from no lines, and WriteAllLines creates the file at the end.
            List<string> lines = ReadIni || File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            foreach (IniConfig cfg in IniConfigs)
            {
                // The name match is exact and case-sensitive; a missing variable aborts before the
                // final write, so the file is left unchanged.
                Variable variable = context.Variables.Find(f => f.Name == cfg.VarName);
                if (variable == null)
                {
                    throw new Exception("变量不存在：" + cfg.VarName);
                }
                // In write mode a missing section is appended as "[Section]", so section is never
                // negative below; when reading, -1 skips FindKey and leads to the "not found"
                // error.
                int section = FindSection(lines, cfg.Section);
                if (section < 0 && !ReadIni)
                {
                    //添加配置段
                    lines.Add("[" + cfg.Section + "]");
                    section = lines.Count - 1;
                }
                int end = 0;
                int key = section < 0 ? -1 : FindKey(lines, section, cfg.Key, out end);
                if (ReadIni)
                {
                    if (key < 0)
                    {
                        throw new Exception("INI文件中没有 [" + cfg.Section + "] " + cfg.Key);
                    }
                    // The value is everything after the first '=', trimmed: "name = main" gives
                    // "main". FindKey only matches lines that have a key before a '='.
                    string value = lines[key].Substring(lines[key].IndexOf('=') + 1).Trim();
                    switch (variable.VariableType)
                    {
                        case VariableType.Int:
                            // int.Parse throws on text such as "abc"; "5432" gives 5432.
                            variable.IntValue = int.Parse(value);
                            break;
                        case VariableType.String:
                            variable.StrValue = value;
                            break;
                        case VariableType.List:
                            // Commas split without trimming: "h1,h2" gives ["h1","h2"], and an
                            // empty value gives one empty item.
                            variable.ListValue = new List<string>(value.Split(','));
                            break;
                    }
                }
                else
                {
                    // This mirrors the read side: ["a","b"] is written as "l=a,b", and 7 as "n=7".
                    string line = cfg.Key + "=" + (variable.VariableType == VariableType.Int ? variable.IntValue.ToString()
                        : variable.VariableType == VariableType.List ? string.Join(",", variable.ListValue) : variable.StrValue);
                    if (key >= 0)
                    {
                        // The whole line is replaced, so the file's spacing around '=' and the
                        // file's casing of the key give way to cfg.Key.
                        lines[key] = line;
                    }
                    else
                    {
                        //添加到配置段末尾的空行之前
                        while (end > section + 1 && lines[end - 1].Trim() == "")
                        {
                            end--;
                        }
                        // Inserting shifts the later indexes, which is why every row searches
                        // again instead of reusing positions.
                        lines.Insert(end, line);
                    }
                }
            }
            if (!ReadIni)
            {
                File.WriteAllLines(file, lines);
            }
        }

        public override void ShowConfig()
        {
            API.ShowConfigForm(this, new IniSettingsPanel());
        }

        /// <summary>
        /// Only the path text is checked; the file's existence and the rows are not.
        /// </summary>
        public override void Validate(ActivityContext context)
        {
            if (string.IsNullOrEmpty(IniFile))
            {
                throw new Exception("INI文件路径为空");
            }
        }

        //配置段的行号，没有时为 -1
        private static int FindSection(List<string> lines, string section)
        {
            // The first matching header wins when a section appears twice, and "[ db ]" does not
            // match "db".
            return lines.FindIndex(f => string.Equals(f.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        //配置段内配置项的行号，没有时为 -1；end 是配置段之后的行号
        private static int FindKey(List<string> lines, int section, string key, out int end)
        {
            // On -1, end is where the scan stopped, which is the next header or lines.Count. On a
            // match, end is the key line, and Execute uses it only when the key is missing.
            for (end = section + 1; end < lines.Count && !lines[end].TrimStart().StartsWith("["); end++)
            {
                int pos = lines[end].IndexOf('=');
                // pos > 0 skips lines without '=' or starting with it; "PORT" matches "port=5432".
                if (pos > 0 && string.Equals(lines[end].Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return end;
                }
            }
            return -1;
        }
    }
}
