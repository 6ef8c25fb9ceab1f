/*
 * Runs a user-written C# snippet as a flow step. The snippet is pasted into a fixed static method
 * and compiled in memory against this library. The compiled method is cached by the snippet's text
 * in a table shared by every ScriptTool. Run then calls it with the step's own Inputs and Outputs
 * and the global variable table, so the script reads and writes those collections directly.
 */
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Reflection;

namespace MyProcesses.Processes
{
    /// <summary>
    /// The 脚本, 分支 and 多分支 step: Script holds C# statements that run with Inputs, Outputs and
    /// GlobalVars in scope, e.g. <c>Outputs["Branch1"] = Convert.ToDouble(Inputs["面积"]) > 100;</c>.
    /// The script is compiled when it first runs and again only after it changes.
    /// </summary>
    public class ScriptTool : IProcess
    {
        public string Script = string.Empty;

        /// <summary>
        /// Keyed by the exact script text, so two steps with the same script share one compiled
        /// method and an edited script compiles anew.
        /// </summary>
        private static readonly ConcurrentDictionary<string, MethodInfo> compiled = new ConcurrentDictionary<string, MethodInfo>();

        private const string Template = @"using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using MyProcesses;

public static class UserScript
{{
    public static void Run(ProcessParamCollection Inputs, ProcessParamCollection Outputs, ConcurrentDictionary<string, object> GlobalVars)
    {{
#line 1
{0}
    }}
}}";

        /// <summary>
        /// Null with the compiler's errors in Msg when the script does not compile.
        /// </summary>
        private MethodInfo Compile()
        {
            string script = Script ?? string.Empty;
            if (compiled.TryGetValue(script, out var method)) return method;
            using (var provider = new CSharpCodeProvider())
            {
                var options = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
                options.ReferencedAssemblies.Add("System.dll");
                options.ReferencedAssemblies.Add("System.Core.dll");
                // Lets the script use ProcessParamCollection from this library.
                options.ReferencedAssemblies.Add(typeof(IProcess).Assembly.Location);
                var results = provider.CompileAssemblyFromSource(options, string.Format(Template, script));
                var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                {
                    Msg = "脚本编译失败:" + string.Join(";", errors.Select(e => $"第{e.Line}行 {e.ErrorText}"));
                    return null;
                }
                method = results.CompiledAssembly.GetType("UserScript").GetMethod("Run");
                compiled.TryAdd(script, method);
                return method;
            }
        }

        public override bool Run()
        {
            Msg = string.Empty;
            try
            {
                var method = Compile();
                if (method == null)
                {
                    Result = false;
                    return false;
                }
                method.Invoke(null, new object[] { Params.Inputs, Params.Outputs, dicGlobalVars });
                Result = true;
            }
            catch (TargetInvocationException ex)
            {
                Result = false;
                // Exceptions thrown by the script arrive wrapped by Invoke, so the inner message
                // is the script's own.
                Msg = "脚本运行失败:" + ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                Result = false;
                Msg = "脚本运行失败:" + ex.Message;
            }
            return Result;
        }
    }
}
