/*
 * Provides an interactive C# console window backed by a Mono.CSharp Evaluator, plus a way to run a
 * script file without a window. One TextArea holds both output and the current input line;
 * _inputStart marks where the editable input begins after the latest ">" prompt, and the key
 * handler keeps the caret at or after it. Enter takes the text after _inputStart, records it in
 * history, runs it through the evaluator and adds a new prompt. Scripts get an Eval class whose
 * Import and Print helpers reach this evaluator and this form through two script variables set by
 * reflection.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore;
using FTPRushCore.Settings;
using FTPRushCore.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mono.CSharp;

namespace FTPRushDesktop
{
    public class TerminalForm : Form, ITerminalConsole
    {
        /// <summary>
        /// Static handle that OnClosed clears when it refers to the closing form.
        /// </summary>
        public static TerminalForm CommandLineTerminalForm;
        Evaluator _evaluator;
        TextArea _textArea;
        /// <summary>
        /// Steps back from the newest history entry; 0 after each run, 1 means the newest.
        /// </summary>
        int _inputHistory;
        /// <summary>
        /// True once output has been appended after the prompt; the next key press then only opens
        /// a fresh prompt.
        /// </summary>
        public bool ChangedFromOutPut { get; set; }
        /// <summary>
        /// Text index just after the current prompt's "&gt;"; everything from here to the end is
        /// the input being typed.
        /// </summary>
        int _inputStart = -1;
        List<string> _inputList = new List<string>();

        public TerminalForm()
        {
            Title = Options.Lang[L.Terminal];
            Command cmdImport = new Command { MenuText = Options.Lang[L.Open] };
            cmdImport.Executed += (sender, e) =>
            {
                var dialog = new OpenFileDialog();
                if (dialog.ShowDialog(this) == DialogResult.Ok)
                {
                    LoadFile(dialog.FileName);
                }
            };

            Command cmdExit = new Command { MenuText = Options.Lang[L.Close] };
            cmdExit.Executed += (sender, e) =>
            {
                Close();
            };

            Menu = new Eto.Forms.MenuBar
            {
                Items =
                {                    
                    new ButtonMenuItem
                    {
                        Text=Options.Lang[L.File],
                        Items ={ cmdImport, cmdExit }
                    },
                },
            };

            _textArea = new TextArea();
            _textArea.BackgroundColor = Colors.Black;
            _textArea.TextColor = Colors.White;
            _textArea.Width = 700;
            _textArea.Height = 500;
            _textArea.KeyDown += TextArea_KeyDown;
            Content = _textArea;
            _textArea.Append("FTP Rush " + Options.Lang[L.Terminal], false);
            AddPrompt();
            _textArea.Focus();
            _evaluator = CreateEval(this);
            Owner = Eto.Forms.Application.Instance.MainForm;
        }

        /// <summary>
        /// With a form, compiler messages go through a CustomTextWriter wrapping it; with null, to
        /// the default console printer, which RunFileWithParam uses.
        /// </summary>
        static Evaluator CreateEval(TerminalForm terminalForm = null)
        {
            ReportPrinter output;
            if(terminalForm == null)
                output = new ConsoleReportPrinter();
            else
                output = new ConsoleReportPrinter(new CustomTextWriter(terminalForm));

            var eval = new Evaluator(new CompilerContext(new CompilerSettings { WarningLevel = 0 }, output));
            eval.LoadAssembly("FTPRushCore.dll");
            eval.LoadAssembly("Mono.CSharp.dll");
            eval.Run("using FTPRushCore.Scripts");
            eval.Run("using FTPRushCore.Models");
            eval.Run("using FTPRushCore.Settings");
            eval.Run("using Mono.CSharp");
            eval.Run("using System.Collections.Generic");
            // Both variables are declared null here and given real values by reflection once the
            // Eval class is compiled.
            eval.Run("Evaluator g_evaluator = null");
            eval.Run("ITerminalConsole i_terminal = null");
            // Import passes string arguments as verbatim literals with their quotes doubled, so a
            // backslash or a quote in an argument reaches the script unchanged.
            eval.Run(@"public class Eval
            {
                public static void Import(string filename,params object[] args)
                {                    
                    string input = Sys.ReadFile(filename);
                    List<string> paramList = new List<string>();
                    if(args != null)
                    {
                        foreach(var arg in args)
                        {
                            if(arg is string)
                            {
                                paramList.Add(""@\"""" + arg.ToString().Replace(""\"""", ""\""\"""") + ""\"""");
                            }
                            else
                                paramList.Add(arg.ToString());
                        }
                    }  
                    Sys.Run(g_evaluator.Run, input, paramList);
                }
                
                public static void Print(string text)
                {
                    Sys.Print(i_terminal, text);
                }

                public static void Print(object value)
                {
                    Sys.Print(i_terminal, value.ToString());
                }
                
                public static void Println(string text)
                {
                    Sys.Print(i_terminal, text + ""\n"");
                }

                public static void Println(object value)
                {
                    Sys.Print(i_terminal, value.ToString() + ""\n"");
                }
            }");
            // Lets scripts call Import, Print and Println without the Eval prefix.
            eval.Run("using static Eval;");

            // Evaluator keeps script-declared variables in its non-public "fields" dictionary
            // keyed by name. Setting them gives g_evaluator this evaluator, so Import runs further
            // files in it, and i_terminal the form, or null when there is none.
            var fields = typeof(Evaluator).GetField("fields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(eval) as Dictionary<string, Tuple<FieldSpec, System.Reflection.FieldInfo>>;
            fields["g_evaluator"].Item2.SetValue(eval, eval);
            fields["i_terminal"].Item2.SetValue(eval, terminalForm);
            return eval;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (CommandLineTerminalForm == this)
            {
                CommandLineTerminalForm = null;
            }
            // Clears i_terminal so the evaluator no longer refers to the closed form.
            var fields = typeof(Evaluator).GetField("fields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_evaluator) as Dictionary<string, Tuple<FieldSpec, System.Reflection.FieldInfo>>;
            fields["i_terminal"].Item2.SetValue(_evaluator, null);
            base.OnClosed(e);
        }
        
        public void AddOutput(string text)
        {
            // Scrolls to the new text and marks output, so the next key press starts a new prompt
            // below it.
            _textArea.Append(text, true);
            ChangedFromOutPut = true;
        }

        public void Print(string text)
        {
            AddOutput(text);
        }

        void AddPrompt()
        {
            // A prompt always starts on its own line.
            if (!_textArea.Text.EndsWith("\n"))
                _textArea.Append("\n", false);
            _textArea.Append(">", false);
            _inputStart = _textArea.Text.Length;
            _textArea.CaretIndex = _textArea.Text.Length;
            ChangedFromOutPut = false;
        }
        void AddText(string txt)
        {
            // If anything was typed or printed since the prompt, a new prompt is opened first so
            // the added text becomes the whole input.
            if (_textArea.CaretIndex != _inputStart)
                AddPrompt();
            _textArea.Append(txt, false);
            _textArea.CaretIndex = _textArea.Text.Length;
        }
        string GetHistoryInput()
        {
            if (_inputList.Count == 0)
                return null;
            // Clamps the step into 1..Count. With history [a, b, c], one Up gives step 1 and c,
            // two give b; Down from step 1 goes to 0, is clamped back to 1 and shows c again.
            if (_inputHistory <= 1)
                _inputHistory = 1;
            if (_inputHistory > _inputList.Count)
                _inputHistory = _inputList.Count;
            return _inputList[_inputList.Count - _inputHistory];
        }
        void AddHistoryInput(string txt)
        {
            if (_inputList.Count == 0)
            {
                _inputList.Add(txt);
                return;
            }
            // An entry equal to the newest one is skipped, so repeating a command leaves one
            // history entry.
            if (_inputList[_inputList.Count - 1] != txt)
                _inputList.Add(txt);
        }
        void RunInput()
        {
            string input = _textArea.Text.Substring(_inputStart, _textArea.Text.Length - _inputStart);
            AddHistoryInput(input);
            // Resets so the next Up shows the entry just run.
            _inputHistory = 0;
            // Breaks the line before running so any output starts below the input.
            _textArea.Append("\r\n", false);
            try
            {
                Sys.Run(_evaluator.Run, input, new List<string>());
            }
            catch(Exception ex)
            {
                // An exception's message is printed in place, and AddPrompt still follows.
                _textArea.Append(ex.Message+ "\r\n", false);
            }
            AddPrompt();
        }
        void LoadFile(string filename)
        {
            if (!Rush.VerifyLocalPath(ref filename))
                return;
            try
            {
                using (var stream = new System.IO.StreamReader(filename))
                {
                    AddText(stream.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Other, LogLevel.Warning, ex.Message);
            }
            _textArea.Focus();
        }

        static string ToLiteral(string value)
        {
            // Escapes backslashes and then quotes into a regular C# string literal; C:\a"b becomes
            // "C:\\a\"b", and null becomes an empty literal.
            return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Writes an Import call for the file in paramList[0], with the remaining items as string
        /// arguments, into the input line without running it. The caller's list loses its first
        /// item.
        /// </summary>
        void LoadFileWithParam(List<string> paramList)
        {
            if (paramList.Count == 0)
                return;
            string filename = paramList[0];
            try
            {
                string input = "Import(" + ToLiteral(filename);
                paramList.RemoveAt(0);
                foreach (var arg in paramList)
                {
                    input += "," + ToLiteral(arg);
                }
                input += ");";
                AddText(input);
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Other, LogLevel.Warning, ex.Message);
            }
            _textArea.Focus();
        }

        /// <summary>
        /// Builds the same Import call but runs it at once in a new evaluator created without a
        /// form, so i_terminal is null and compiler messages go to the console printer. The
        /// caller's list loses its first item.
        /// </summary>
        public static void RunFileWithParam(List<string> paramList)
        {
            if (paramList.Count == 0)
                return;
            string filename = paramList[0];
            try
            {
                string input = "Import(" + ToLiteral(filename);
                paramList.RemoveAt(0);
                foreach (var arg in paramList)
                {
                    input += "," + ToLiteral(arg);
                }
                input += ");";
                CreateEval().Run(input);
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Other, LogLevel.Warning, ex.Message);
            }
        }

        /// <summary>
        /// The Import call is put into the input line and then run as if Enter were pressed, so it
        /// is echoed and kept in history.
        /// </summary>
        public void LoadRunFile(List<string> paramList)
        {
            LoadFileWithParam(paramList);
            RunInput();
        }

        private async void TextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // After output, the key only opens a fresh prompt and is swallowed; the next press
            // then types.
            if (ChangedFromOutPut)
            {
                AddPrompt();
                e.Handled = true;
                return;
            }

            if (_textArea.CaretIndex >= _inputStart)
            {
                // At the prompt boundary, keys that would delete or move into the prompt are
                // swallowed.
                if( _textArea.CaretIndex == _inputStart)
                {
                    if (e.Key == Keys.Backspace || e.Key == Keys.Left || e.Key == Keys.Delete)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                if (e.Key == Keys.Enter)
                {
                    e.Handled = true;
                    RunInput();
                }
                if (e.Key == Keys.Up)
                {
                    _inputHistory++;
                    string history = GetHistoryInput();
                    if(history != null)
                    {
                        // Replaces the current input with the history entry by cutting the text
                        // back to _inputStart.
                        _textArea.Text = _textArea.Text.Substring(0, _inputStart);
                        _textArea.Append(history, false);
                    }
                    e.Handled = true;
                }
                if (e.Key == Keys.Down)
                {
                    _inputHistory--;
                    string history = GetHistoryInput();
                    if (history != null)
                    {
                        _textArea.Text = _textArea.Text.Substring(0, _inputStart);
                        _textArea.Append(history, false);
                    }
                    e.Handled = true;
                }
            }
            else
            {
                // A caret left in earlier text is moved to the end and the key discarded, so past
                // output cannot be edited.
                _textArea.CaretIndex = _textArea.Text.Length;
                e.Handled = true;
            }
        }
    }
}
