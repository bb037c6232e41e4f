/*
 * Runs a Python script from the Python script folder through ScriptRunner, passing the process
 * variables named in VarList. The static constructor looks the interpreter up once into the shared
 * PythonPath. Validate stops the run when no interpreter was found or no script is set.
 */
using litsdk;
using PythonActivityUi;
using ScriptExecution;
using System;
using System.Collections.Generic;

namespace litext
{
    [ActivityInfo(Name = "执行Python脚本")]
    public class PythonActivity : ProcessActivity
    {
        //Python解释器路径，没找到时为空
        public static string PythonPath;

        private string name;

        public string PyFile;

        public List<string> VarList;

        /// <summary>
        /// This runs once per process before first use, so every instance shares the same
        /// PythonPath until FindPython is called again.
        /// </summary>
        static PythonActivity()
        {
            FindPython();
        }

        public PythonActivity()
        {
            name = "执行Python脚本";
            PyFile = "";
            VarList = new List<string>();
        }

        //宿主目录下的Python脚本目录，没有就创建
        public static string PythonDir => ScriptRunner.ScriptDir("python");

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

        //在PATH中查找Python解释器
        public static void FindPython()
        {
            // On Windows the name searched for is "python.exe"; elsewhere it is "python3".
            PythonPath = ScriptRunner.FindExecutableOnPath(Environment.OSVersion.Platform == PlatformID.Win32NT ? "python.exe" : "python3");
        }

        public override void Execute(ActivityContext context)
        {
            // PyFile is relative to PythonDir and joined by plain concatenation, so it holds a
            // bare file name.
            ScriptRunner.Execute(context, PythonDir + PyFile, PythonPath, VarList);
        }

        public override void ShowConfig()
        {
            API.ShowConfigForm(this, new PythonActivityEditor());
        }

        /// <summary>
        /// The interpreter check comes first, so a missing interpreter hides a missing file.
        /// </summary>
        public override void Validate(ActivityContext context)
        {
            if (string.IsNullOrEmpty(PythonPath))
            {
                throw new Exception("未找到Python解释器");
            }
            if (string.IsNullOrEmpty(PyFile))
            {
                throw new Exception("请选择Python文件");
            }
        }
    }
}
