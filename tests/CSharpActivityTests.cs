/*
 * xUnit tests for CSharpActivity: code that edits context variables across two runs, empty code
 * rejected by Validate, and compiler errors surfaced by Execute. The assembly attribute makes
 * every test in this assembly run one at a time, including those sharing the script folders and
 * the static interpreter paths.
 */
using litsdk;
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace litext.Tests
{
    public class CSharpActivityTests
    {
        [Fact]
        public void Execute_ChangesVariables_AlsoFromTheCompiledCache()
        {
            ActivityContext context = new ActivityContext
            {
                Variables =
                {
                    new Variable { Name = "n", VariableType = VariableType.Int, IntValue = 2 },
                    new Variable { Name = "s", VariableType = VariableType.String, StrValue = "ab" }
                }
            };
            // "AB2" needs "{#s}" replaced by "ab" before the code runs, then upper-cased and
            // followed by Variables.Count, 2. The second Execute must run again: 6 * 3 = 18.
            CSharpActivity activity = new CSharpActivity { Code = "context.Variables.Find(v => v.Name == \"n\").IntValue *= 3;\ncontext.Variables.Find(v => v.Name == \"s\").StrValue = \"{#s}\".ToUpper() + context.Variables.Count;" };
            activity.Validate(context);
            activity.Execute(context);
            Assert.Equal(6, context.Variables[0].IntValue);
            Assert.Equal("AB2", context.Variables[1].StrValue);
            activity.Execute(context);
            Assert.Equal(18, context.Variables[0].IntValue);
        }

        [Fact]
        public void Validate_EmptyCode_Throws()
        {
            Exception ex = Assert.Throws<Exception>(() => new CSharpActivity().Validate(new ActivityContext()));
            // The message is compared with the table entry, not a literal, so the test follows any
            // change to that text.
            Assert.Equal(StringTable.Get(740), ex.Message);
        }

        [Fact]
        public void Execute_CodeThatDoesNotCompile_ThrowsTheCompilerError()
        {
            // Assigning a string to an int fails to compile; the message must start with the table
            // prefix and carry the compiler's text, which names "string".
            Exception ex = Assert.Throws<Exception>(() => new CSharpActivity { Code = "int x = \"text\";" }.Execute(new ActivityContext()));
            Assert.StartsWith(StringTable.Get(636), ex.Message);
            Assert.Contains("string", ex.Message);
        }
    }
}
