/*
 * Runs user-entered C# code as a workflow step. Execute expands variables in Code, hashes the
 * expanded text with MD5, and uses the prefixed hex hash both as the key to a process-wide cache
 * of compiled instances and as the suffix of the generated type name. On a cache miss it wraps the
 * code with GenerateSource, compiles it in memory against a fixed set of references, creates the
 * instance by name, caches it and then invokes it. On a hit it invokes the cached instance
 * directly. Validate only rejects an empty Code before a run.
 */
using litsdk;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace litext
{
    [ActivityInfo(Name = "执行C#代码")]
    public class CSharpActivity : ProcessActivity
    {
        /// <summary>
        /// Backs the Name property; it starts as a table string and the host may overwrite it.
        /// </summary>
        private string name;

        /// <summary>
        /// Raw source as entered. It is hashed only after ReplaceVar, so the same Code with
        /// different variable values yields different cache entries and separate compilations.
        /// </summary>
        public string Code;

        /// <summary>
        /// Shared by every instance in the process and keyed by the prefixed hash. Nothing here
        /// removes entries, so each distinct expanded source is compiled at most once per process.
        /// </summary>
        private static Dictionary<string, object> compiledScripts;

        static CSharpActivity()
        {
            compiledScripts = new Dictionary<string, object>();
        }

        public CSharpActivity()
        {
            name = StringTable.Get(1366);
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
            // Expansion must come before hashing, so that the hash describes exactly the text that
            // gets compiled.
            string evalcode = context.ReplaceVar(Code);
            string hashstr = "";
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(evalcode);
                // MD5 yields 16 bytes, which BitConverter renders as 32 hex digits in pairs; a
                // table string is then stripped from that text.
                hashstr = BitConverter.ToString(md5.ComputeHash(bytes)).Replace(StringTable.Get(122), "");
            }
            // The prefixed string is the cache key, the text GenerateSource splices into the
            // source, and the suffix of the type name passed to CreateInstance, so all three uses
            // must stay in step.
            hashstr = StringTable.Get(128) + hashstr;
            // A hit skips compilation and reuses the same object, so any fields the user code sets
            // persist between runs.
            if (compiledScripts.ContainsKey(hashstr))
            {
                object value = compiledScripts[hashstr];
                // The method is looked up by name on every call and receives the activity context
                // as its only argument.
                value.GetType().GetMethod(StringTable.Get(702)).Invoke(value, new object[] { context });
                API.WriteLog(StringTable.Get(720));
            }
            else
            {

                CSharpCodeProvider cSharpCodeProvider = new CSharpCodeProvider();
                CompilerParameters compilerParameters = new CompilerParameters();
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(134));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(158));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(202));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(234));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(268));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(308));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(360));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(414));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(460));
                compilerParameters.ReferencedAssemblies.Add(StringTable.Get(512));
                // These three references are resolved under the application base directory, while
                // the earlier ones are given by plain name.
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.Get(544));
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.Get(586));
                compilerParameters.ReferencedAssemblies.Add(AppDomain.CurrentDomain.BaseDirectory + StringTable.Get(610));
                compilerParameters.GenerateExecutable = false;
                // The assembly is loaded into the current process, and no DLL is kept on disk.
                compilerParameters.GenerateInMemory = true;
                CompilerResults compilerResults = cSharpCodeProvider.CompileAssemblyFromSource(compilerParameters, new string[] { GenerateSource(evalcode, hashstr) });
                // On failure, every compiler message is joined after a header and thrown. Nothing
                // is cached, so the next Execute compiles again.
                if (compilerResults.Errors.HasErrors)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append(StringTable.Get(636));
                    foreach (CompilerError error in compilerResults.Errors)
                    {
                        stringBuilder.Append(error.ErrorText + StringTable.Get(650));
                    }
                    throw new Exception(stringBuilder.ToString());
                }
                // This name must match the type that GenerateSource declares around the hash, or
                // no instance can be created.
                object obj = compilerResults.CompiledAssembly.CreateInstance(StringTable.Get(658) + hashstr);
                // The instance is cached before it is invoked, so an exception thrown by the user
                // code still leaves the compiled instance reusable.
                compiledScripts.Add(hashstr, obj);
                obj.GetType().GetMethod(StringTable.Get(702)).Invoke(obj, new object[] { context });
                API.WriteLog(StringTable.Get(720));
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
                throw new Exception(StringTable.Get(740));
            }
        }

        /// <summary>
        /// Builds the compilation unit from fixed table strings separated by newlines. The hash
        /// goes into one line and the user code sits between the surrounding lines, so compiler
        /// line numbers are offset by the lines placed before it.
        /// </summary>
        private static string GenerateSource(string code, string hash)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.Get(760));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(790));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(860));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(900));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(950));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1012));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1042));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1074));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1136));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1142)
                + hash);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1180));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1194));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1302));
            stringBuilder.Append(Environment.NewLine);
            // Inserted verbatim, so the user text must be valid at the position where the
            // surrounding template places it.
            stringBuilder.Append(code);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1324));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1346));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(StringTable.Get(1360));
            return stringBuilder.ToString();
        }
    }
}
