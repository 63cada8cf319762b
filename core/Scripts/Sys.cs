using System;
using System.Collections.Generic;

namespace FTPRushCore.Scripts
{
    /// <summary>
    /// The console a script prints to.
    /// </summary>
    public interface ITerminalConsole
    {
        void Print(string text);
    }

    // SKELETON: written by the terminal issue.
    public static class Sys
    {
        public static void Run(Func<string, bool> run, string input, List<string> args) => throw new NotImplementedException();
        public static void Print(ITerminalConsole terminal, string text) => throw new NotImplementedException();
        public static string ReadFile(string fileName) => throw new NotImplementedException();
    }
}
