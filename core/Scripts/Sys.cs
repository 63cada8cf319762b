using System;
using System.Collections.Generic;
using System.IO;

namespace FTPRushCore.Scripts
{
    /// <summary>
    /// The console a script prints to.
    /// </summary>
    public interface ITerminalConsole
    {
        void Print(string text);
    }

    /// <summary>
    /// What the terminal's script prelude calls in the core: running a script's text, printing and
    /// reading script files.
    /// </summary>
    public static class Sys
    {
        /// <summary>
        /// The shape of Mono.CSharp's Evaluator.Evaluate, which, unlike Evaluator.Run, hands back
        /// the value of an expression.
        /// </summary>
        delegate string Evaluate(string input, out object result, out bool resultSet);

        /// <summary>
        /// Runs input through run. A script sees its arguments as <c>object[] args</c>, built from
        /// args, the C# literals Import makes of its own arguments ("\"a\"", "1"); input with none
        /// gets an empty args. When run is an Evaluator's Run, the value of an expression is printed
        /// to the script's console, the i_terminal that the terminal's prelude declares.
        /// </summary>
        public static void Run(Func<string, bool> run, string input, List<string> args)
        {
            run("object[] args = new object[] { " + string.Join(", ", args) + " };");
            var evaluate = run.Target == null ? null : (Evaluate)Delegate.CreateDelegate(typeof(Evaluate), run.Target, "Evaluate", false, false);
            if (evaluate == null)
            {
                run(input);
                return;
            }
            evaluate(input, out object result, out bool resultSet);
            if (resultSet)
            {
                evaluate("i_terminal", out object terminal, out _);
                Print(terminal as ITerminalConsole, (result ?? "null").ToString());
            }
        }

        /// <summary>
        /// Writes to the terminal, or to the log when the script runs without one.
        /// </summary>
        public static void Print(ITerminalConsole terminal, string text)
        {
            if (terminal != null)
                terminal.Print(text);
            else
                Rush.Log(LogFrom.Other, LogLevel.Status, text);
        }

        /// <summary>
        /// A relative file name is taken from the current folder, as Rush.VerifyLocalPath does.
        /// </summary>
        public static string ReadFile(string fileName)
        {
            Rush.VerifyLocalPath(ref fileName);
            return File.ReadAllText(fileName);
        }
    }
}
