using litsdk;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using litext;

namespace litext
{
    [ActivityInfo(Name = "执行C#代码")]
    public class CSharpActivity : ProcessActivity
    {
        private string name;

        public string Code;

        private static Dictionary<string, object> compiledScripts;

        static CSharpActivity()
        {
            compiledScripts = new Dictionary<string, object>();
        }

        public CSharpActivity()
        {
            name = StringTable.eTbf2I3q0a(1366);
            Code = "";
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
            string evalcode = context.ReplaceVar(Code);
            string hashstr = "";
            using (MD5 mD = MD5.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(evalcode);
                hashstr = BitConverter.ToString(mD.ComputeHash(bytes)).Replace(StringTable.eTbf2I3q0a(122), "");
            }
            hashstr = StringTable.eTbf2I3q0a(128) + hashstr;
            if (compiledScripts.ContainsKey(hashstr))
            {
                object value = compiledScripts[hashstr];
                value.GetType().GetMethod(StringTable.eTbf2I3q0a(702)).Invoke(value, new object[] { context });
                API.WriteLog(StringTable.eTbf2I3q0a(720));
            }
            else
            {

                CSharpCodeProvider cSharpCodeProvider = new CSharpCodeProvider();
                CompilerParameters compilerParameters = new CompilerParameters();
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(134));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(158));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(202));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(234));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(268));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(308));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(360));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(414));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(460));
                compilerParameters.ReferencedAssemblies.Add(StringTable.eTbf2I3q0a(512));
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.eTbf2I3q0a(544));
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.eTbf2I3q0a(586));
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.eTbf2I3q0a(610));
                compilerParameters.GenerateExecutable = false;
                compilerParameters.GenerateInMemory = true;
                CompilerResults compilerResults = cSharpCodeProvider.CompileAssemblyFromSource(compilerParameters, new string[] { GenerateSource(evalcode, hashstr) });
                if (compilerResults.Errors.HasErrors)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append(StringTable.eTbf2I3q0a(636));
                    foreach (CompilerError error in compilerResults.Errors)
                    {
                        stringBuilder.Append(error.ErrorText + StringTable.eTbf2I3q0a(650));
                    }
                    throw new Exception(stringBuilder.ToString());
                }
                object obj = compilerResults.CompiledAssembly.CreateInstance(StringTable.eTbf2I3q0a(658) + hashstr);
                compiledScripts.Add(hashstr, obj);
                obj.GetType().GetMethod(StringTable.eTbf2I3q0a(702)).Invoke(obj, new object[] { context });
                API.WriteLog(StringTable.eTbf2I3q0a(720));
            }
        }

        public override void ShowConfig()
        {
            API.ShowConfigForm(this, new ConfigControl());
        }

        public override void Validate(ActivityContext context)
        {
            if (string.IsNullOrEmpty(Code))
            {
                throw new Exception(StringTable.eTbf2I3q0a(740));
            }
        }

        private static string GenerateSource(string code, string hash)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.eTbf2I3q0a(760));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(790));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(860));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(900));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(950));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1012));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1042));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1074));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1136));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1142)
                + hash);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1180));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1194));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1302));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(code);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1324));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1346));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.eTbf2I3q0a(1360));
            return stringBuilder.ToString();
        }
    }
}
