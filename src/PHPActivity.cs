/*
 * Runs a PHP script from the PHP script folder through ScriptRunner, passing the process variables
 * named in VarList. The interpreter is looked up once, by the static constructor, into the shared
 * PhpPath. Validate refuses to run when that lookup found nothing or no script is chosen.
 */
using litsdk;
using PhpActivityEditor;
using ScriptExecution;
using System;
using System.Collections.Generic;

namespace litext
{
    [ActivityInfo(Name = "执行PHP脚本")]
    public class PHPActivity : ProcessActivity
    {
        //PHP解释器路径，没找到时为空
        public static string PhpPath;

        private string name;

        public string PhpFile;

        public List<string> VarList;

        /// <summary>
        /// Runs once before the type is first used, so all instances share one PhpPath; calling
        /// FindPhp again refreshes it.
        /// </summary>
        static PHPActivity()
        {
            FindPhp();
        }

        public PHPActivity()
        {
            name = "执行PHP脚本";
            PhpFile = "";
            VarList = new List<string>();
        }

        //宿主目录下的PHP脚本目录，没有就创建
        public static string PHPDir => ScriptRunner.ScriptDir("php");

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

        //在PATH中查找PHP解释器
        public static void FindPhp()
        {
            // The name searched for is "php.exe" on Windows and "php" elsewhere.
            PhpPath = ScriptRunner.FindExecutableOnPath(Environment.OSVersion.Platform == PlatformID.Win32NT ? "php.exe" : "php");
        }

        public override void Execute(ActivityContext context)
        {
            // PhpFile is a name relative to PHPDir, joined by plain concatenation, as in
            // "test_change.php".
            ScriptRunner.Execute(context, PHPDir + PhpFile, PhpPath, VarList);
        }

        public override void ShowConfig()
        {
            API.ShowConfigForm(this, new PhpActivityForm());
        }

        /// <summary>
        /// The interpreter is checked first, so with neither an interpreter nor a file the
        /// interpreter message wins.
        /// </summary>
        public override void Validate(ActivityContext context)
        {
            if (string.IsNullOrEmpty(PhpPath))
            {
                throw new Exception("未找到PHP解释器");
            }
            if (string.IsNullOrEmpty(PhpFile))
            {
                throw new Exception("请选择PHP文件");
            }
        }
    }
}
