using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Views
{
    public sealed class PatcherApp : System.Windows.Application
    {
        private bool _contentLoaded;

        #region Constructor(s)

        public PatcherApp()
        {

        }

        #endregion

        #region Static Methods

        internal static int LoadAndInvokeAssemblies(string version)
        {
            Console.WriteLine(StringResolver.GetString(-646521834) + version + StringResolver.GetString(-646521846));

            Assembly winFormsAssembly;
            Assembly wpfAssembly;

            string folder = VersionHelper.ReadRegistryValue(StringResolver.GetString(-646521808), version);

            try
            {
                winFormsAssembly = null;
                wpfAssembly = null;

                string winFormsPath = folder + StringResolver.GetString(-646521811) + VersionHelper.FormatPlatformPath(VersionHelper.PlatformType.WinForms, version);
                if (File.Exists(winFormsPath))
                {
                    winFormsAssembly = Assembly.LoadFile(winFormsPath);
                }

                string wpfPath = folder + StringResolver.GetString(-646521811) + VersionHelper.FormatPlatformPath(VersionHelper.PlatformType.WPF, version);
                if (File.Exists(wpfPath))
                {
                    wpfAssembly = Assembly.LoadFile(wpfPath);
                }

                /* WinForms */
                if (winFormsAssembly != null)
                {
                    Type type = winFormsAssembly.GetType(StringResolver.GetString(-646520879));
                    object instance = Activator.CreateInstance(type);
                    type.InvokeMember(StringResolver.GetString(-646520843), BindingFlags.InvokeMethod, null, instance, new object[2]);
                }

                /* WPF */
                if (wpfAssembly != null)
                {
                    Type type = wpfAssembly.GetType(StringResolver.GetString(-646520879));
                    object instance = Activator.CreateInstance(type);
                    type.InvokeMember(StringResolver.GetString(-646520843), BindingFlags.InvokeMethod, null, instance, new object[2]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + StringResolver.GetString(-646520862) + (ex.InnerException != null ? ex.InnerException.Message : String.Empty));
                return 0;
            }

            return 1;
        }

        public static int RunCommandLine(string[] args)
        {
            /* Discard first argument in the input */
            args = args.Skip(1).ToArray();

            /* If no input parameter is passed */
            if (args.Length == 0)
            {
                Console.WriteLine(StringResolver.GetString(-646520853));
                Console.WriteLine(Environment.NewLine);

                /* Print help */
                Console.WriteLine(StringResolver.GetString(-646520955));
                Console.WriteLine(Environment.NewLine);

                Console.WriteLine(StringResolver.GetString(-646521150));

                return 0;
            }

            /* Console messages log */
            VsRegistrar registrar = new VsRegistrar();

            try
            {
                registrar.Log(StringResolver.GetString(-646522380));

                registrar.Log(string.Format(StringResolver.GetString(-646522484), DateTime.Now));

                registrar.Log(StringResolver.GetString(-646522554));

                /* Log input parameters */
                for (int i = 0; i < args.Length; i++)
                {
                    registrar.Log(string.Format(StringResolver.GetString(-646522512), i + 1, args[i]));
                }

                /* Counts the input parameters that are not switches */
                int fileArgCount = 0;

                /* Exception list */
                List<ArgumentException> errors = new List<ArgumentException>();

                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];

                    /* If it is a switch */
                    if (arg.StartsWith(StringResolver.GetString(-646522517)))
                    {
                        string lowerArg = arg.ToLowerInvariant();

                        if (lowerArg == StringResolver.GetString(-646522605))
                        {
                            if (registrar.Mode == VsRegistrar.RegistrationMode.None)
                            {
                                registrar.Mode = VsRegistrar.RegistrationMode.Install;
                            }
                            else
                            {
                                errors.Add(new ArgumentException(StringResolver.GetString(-646522832)));
                            }
                        }
                        else if (lowerArg == StringResolver.GetString(-646522622))
                        {
                            if (registrar.Mode == VsRegistrar.RegistrationMode.None)
                            {
                                registrar.Mode = VsRegistrar.RegistrationMode.Uninstall;
                            }
                            else
                            {
                                errors.Add(new ArgumentException(StringResolver.GetString(-646522832)));
                            }
                        }
                        else if (lowerArg == StringResolver.GetString(-646522573))
                        {
                            if (registrar.Mode == VsRegistrar.RegistrationMode.None)
                            {
                                registrar.Mode = VsRegistrar.RegistrationMode.InstallGac;
                            }
                            else
                            {
                                errors.Add(new ArgumentException(StringResolver.GetString(-646522832)));
                            }
                        }
                        else if (lowerArg == StringResolver.GetString(-646522591))
                        {
                            if (registrar.Mode == VsRegistrar.RegistrationMode.None)
                            {
                                registrar.Mode = VsRegistrar.RegistrationMode.UninstallGac;
                            }
                            else
                            {
                                errors.Add(new ArgumentException(StringResolver.GetString(-646522832)));
                            }
                        }
                        else if (lowerArg == StringResolver.GetString(-646522659) || lowerArg == StringResolver.GetString(-646522673))
                        {
                            registrar.include2005 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522637) || lowerArg == StringResolver.GetString(-646522651))
                        {
                            registrar.include2008 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522647) || lowerArg == StringResolver.GetString(-646522725))
                        {
                            registrar.include2010 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522737) || lowerArg == StringResolver.GetString(-646522703))
                        {
                            registrar.include2012 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522715) || lowerArg == StringResolver.GetString(-646522793))
                        {
                            registrar.include2013 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522789) || lowerArg == StringResolver.GetString(-646522803))
                        {
                            registrar.include2015 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522767) || lowerArg == StringResolver.GetString(-646522781))
                        {
                            registrar.include2017 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522857) || lowerArg == StringResolver.GetString(-646522855))
                        {
                            registrar.include2019 = true;
                        }
                        else if (lowerArg == StringResolver.GetString(-646522867))
                        {
                            registrar.verboseLog = true;
                        }
                        else
                        {
                            errors.Add(new ArgumentException(StringResolver.GetString(-646521895) + arg + StringResolver.GetString(-646522067)));
                        }
                    }
                    /* If it is not a switch */
                    else
                    {
                        /* Count the non-switch parameters */
                        fileArgCount++;

                        /* If it is the last parameter */
                        if (i == args.Length - 1)
                        {
                            /* Log file name */
                            if (arg.Trim().Length != 0)
                            {
                                registrar.LogFileName = arg.Trim();
                            }
                            else
                            {
                                errors.Add(new ArgumentException(string.Format(StringResolver.GetString(-646522155), arg)));
                            }
                        }
                        else
                        {
                            switch (fileArgCount)
                            {
                                case 1:
                                    registrar.Title = arg.Trim();
                                    if (File.Exists(registrar.Title))
                                    {
                                        registrar.AssemblyPath = Path.GetFullPath(registrar.Title);
                                    }
                                    else
                                    {
                                        errors.Add(new ArgumentException(string.Format(StringResolver.GetString(-646522220), registrar.Title)));
                                    }
                                    break;
                                case 2:
                                    if (arg.Trim().Length != 0)
                                    {
                                        registrar.Description = arg.Trim();
                                    }
                                    else
                                    {
                                        errors.Add(new ArgumentException(string.Format(StringResolver.GetString(-646522201), arg)));
                                    }
                                    break;
                                /* No more non-switch parameters are supported */
                                default:
                                    errors.Add(new ArgumentException(StringResolver.GetString(-646521895) + arg + StringResolver.GetString(-646522067)));
                                    break;
                            }

                        }
                    }
                }

                /* No input exception */
                if (errors.Count == 0)
                {
                    registrar.Run();
                }
                /* There are one or more input exceptions, list them */
                else
                {
                    foreach (ArgumentException ex in errors)
                    {
                        registrar.Log(string.Format(StringResolver.GetString(-646522246), StringResolver.GetString(-646522259), ex));
                    }

                    registrar.Result = VsRegistrar.RegistrationResult.Fail;
                }
            }
            catch(Exception ex)
            {
                registrar.Log(string.Format(StringResolver.GetString(-646522246), StringResolver.GetString(-646522259), ex));
                registrar.Result = VsRegistrar.RegistrationResult.Fail;
            }

            registrar.Log(StringResolver.GetString(-646522316) + registrar.Result);
            registrar.Log(string.Format(StringResolver.GetString(-646522329), DateTime.Now));

            registrar.Log(StringResolver.GetString(-646522380));

            registrar.SaveLog();
            
            return (int)registrar.Result;
        }

        internal static int PatchFolder(string version)
        {
            Console.WriteLine(StringResolver.GetString(-646523405) + version + StringResolver.GetString(-646523503));

            string basePath = VersionHelper.ReadRegistryValue(StringResolver.GetString(-646521808), version);
            basePath += StringResolver.GetString(-646521811);

            return (TryPatchExamples(StringResolver.GetString(-646521490), basePath) +
                TryPatchExamples(StringResolver.GetString(-646521541), basePath));
        }

        private static int TryPatchExamples(string exampleName, string basePath)
        {
            try
            {
                PatchExampleFiles(exampleName, basePath);
            }
            catch (Exception)
            {
                Console.WriteLine(StringResolver.GetString(-646523505) + exampleName + StringResolver.GetString(-646523464));

                return 0;
            }
            return 1;
        }

        private static void PatchExampleFiles(string exampleName, string basePath)
        {
            /* Root path where example code files are stored */
            string root = VersionHelper.ReadRegistryValue(StringResolver.GetString(-646523566), PluginHost.PluginFolderName);

            string folder = root + StringResolver.GetString(-646523569) + exampleName;

            List<string> files = new List<string>();

            files.AddRange(Directory.GetFiles(folder, StringResolver.GetString(-646523529), SearchOption.AllDirectories));

            files.AddRange(Directory.GetFiles(folder, StringResolver.GetString(-646523546), SearchOption.AllDirectories));

            string oldPrefix = StringResolver.GetString(-646523543);

            foreach (string file in files)
            {
                ReplaceInFile(file, StringResolver.GetString(-646523623), oldPrefix, basePath + StringResolver.GetString(-646523609));
                ReplaceInFile(file, StringResolver.GetString(-646523606), oldPrefix, basePath);
                ReplaceInFile(file, StringResolver.GetString(-646523700), oldPrefix, basePath);
                ReplaceInFile(file, StringResolver.GetString(-646523673), oldPrefix, basePath);
            }

            folder = root + StringResolver.GetString(-646523746);

            List<string> otherFiles = new List<string>();

            otherFiles.AddRange(Directory.GetFiles(folder, StringResolver.GetString(-646523529), SearchOption.AllDirectories));

            otherFiles.AddRange(Directory.GetFiles(folder, StringResolver.GetString(-646523546), SearchOption.AllDirectories));

            oldPrefix = string.Format(StringResolver.GetString(-646523775), exampleName);

            foreach (string file in otherFiles)
            {
                ReplaceInFile(file, StringResolver.GetString(-646523623), oldPrefix, basePath + StringResolver.GetString(-646523609));
                ReplaceInFile(file, StringResolver.GetString(-646523606), oldPrefix, basePath);
                ReplaceInFile(file, StringResolver.GetString(-646523700), oldPrefix, basePath);
                ReplaceInFile(file, StringResolver.GetString(-646523673), oldPrefix, basePath);
            }
        }

        private static void ReplaceInFile(string path, string key, string oldPrefix, string newPrefix)
        {
            try
            {
                string text;

                using (FileStream stream = ReadFile(path, out text))
                {
                    if (text.IndexOf(oldPrefix + key, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        return;
                    }

                    WriteFile(Regex.Replace(text, Regex.Escape(oldPrefix + key), match => newPrefix + key, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), stream);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringResolver.GetString(-646523714) + path + StringResolver.GetString(-646523822) + ex.Message);
            }
        }

        private static FileStream ReadFile(string path, out string text)
        {
            int remaining;
            FileStream stream;

            stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite);

            remaining = (int)stream.Length;

            byte[] buffer = new byte[remaining];

            int offset, read;

            offset = 0;

            while (remaining > 0)
            {
                read = stream.Read(buffer, offset, remaining);
                if (read == 0) break;
                offset += read;
                remaining -= read;
            }

            text = Encoding.UTF8.GetString(buffer);

            return stream;
        }

        private static void WriteFile(string text, FileStream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Application-defined methods

        protected override void OnStartup(StartupEventArgs e)
        {
            bool handled = false;
            int exitCode = 0;

            if (e.Args.Length != 0)
            {
                string command = e.Args[0].ToLower();

                if (command.Contains(StringResolver.GetString(-646523838)))
                {
                    handled = true;

                    LoadAndInvokeAssemblies(command.Replace(StringResolver.GetString(-646523838), string.Empty));
                }
                else
                {
                    if (command.Contains(StringResolver.GetString(-646523791)))
                    {
                        handled = true;

                        PatchFolder(command.Replace(StringResolver.GetString(-646523791), string.Empty));
                    }
                    else
                    {
                        if (command.Contains(StringResolver.GetString(-646523795)))
                        {
                            handled = true;

                            exitCode = RunCommandLine(e.Args);
                        }
                    }
                }
            }

            /* Quits after a command-line action */
            if (handled)
            {
                Shutdown(exitCode);
            }
            /* Or continues with the user interface */
            else
            {
                base.OnStartup(e);
            }
        }

        #endregion
		
		/// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if ((this._contentLoaded == true))
            {
                return;
            }
            this._contentLoaded = true;
            this.StartupUri = new System.Uri(StringResolver.GetString(-646523897), System.UriKind.Relative);
            
            System.Uri resourceLocater = new System.Uri(StringResolver.GetString(-646523855), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            PatcherApp app = new PatcherApp();
            app.InitializeComponent();
            app.Run();
        }
    }
}
