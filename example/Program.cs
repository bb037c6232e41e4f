/*
 * Loads litext.dll from the program's directory, picks the Activity subclass named by the first
 * argument, and fills a design-time context with typed variables parsed from the remaining
 * name=value arguments. It then creates the activity, shows its configuration UI, validates and
 * executes it against that context, and prints every context variable. Exit code is 2 when no type
 * matches, 1 when validation or execution throws, and 0 otherwise.
 */
using litsdk;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace example
{
    //示例宿主：把命令行上的变量放进设计上下文，从 litext.dll 创建动作，打开它的配置界面，然后运行它
    internal static class Program
    {
        //用法：example 动作类名 [变量名=值 ...]；整数是 Int，[a,b,c] 是 List，其余是 String
        [STAThread]
        private static int Main(string[] args)
        {
            Assembly litext = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "litext.dll"));
            // Matching uses the exact simple name, and with no arguments the lambda rejects every
            // type, so the usage message is printed.
            Type type = litext.GetTypes().FirstOrDefault(f => args.Length > 0 && f.Name == args[0] && typeof(Activity).IsAssignableFrom(f));
            if (type == null)
            {
                Console.WriteLine("用法：example CSharpActivity|PHPActivity|PythonActivity|IniActivity [变量名=值 ...]");
                return 2;
            }
            ActivityContext context = API.GetDesignActivityContext();
            foreach (string arg in args.Skip(1))
            {
                // The name ends at the first '=', so 'a=b=c' gives name a and value 'b=c'.
                string name = arg.Substring(0, arg.IndexOf('='));
                string value = arg.Substring(name.Length + 1);
                Variable variable = new Variable { Name = name, VariableType = VariableType.String, StrValue = value };
                // An integer check comes before the list check, and StrValue stays set in either
                // case.
                if (int.TryParse(value, out int number))
                {
                    variable.VariableType = VariableType.Int;
                    variable.IntValue = number;
                }
                else if (value.StartsWith("[") && value.EndsWith("]"))
                {
                    variable.VariableType = VariableType.List;
                    // For example, '[a,,b]' yields [a, b] because empty entries are dropped, and
                    // '[]' gives an empty list.
                    variable.ListValue = value.Substring(1, value.Length - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                context.Variables.Add(variable);
            }
            Activity activity = (Activity)Activator.CreateInstance(type);
            Application.EnableVisualStyles();
            activity.ShowConfig();
            try
            {
                activity.Validate(context);
                activity.Execute(context);
            }
            catch (Exception ex)
            {
                Console.WriteLine("错误：" + ex.GetBaseException().Message);
                return 1;
            }
            foreach (Variable item in context.Variables)
            {
                Console.WriteLine(item.Name + "=" + (item.VariableType == VariableType.Int ? item.IntValue.ToString()
                    : item.VariableType == VariableType.List ? "[" + string.Join(",", item.ListValue) + "]" : item.StrValue));
            }
            return 0;
        }
    }
}
