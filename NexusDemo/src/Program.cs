/*
 * Starts the WPF app on an STA thread with at most one instance per session, loads the theme,
 * installs a UI error handler and shows MainWindow; startup failures are written to a file and
 * shown in a message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace NexusDemo
{
    public static class Program
    {
        /// <summary>
        /// The file write has its own empty catch, so failing to write the error file still lets
        /// the message box appear.
        /// </summary>
        [STAThread] public static void Main() { try { Run(); } catch(Exception ex){ try{File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"startup-error.txt"),ex.ToString());}catch{} MessageBox.Show("Nexus Demo no pudo iniciar.\n\n"+ex.Message,"Nexus Demo",MessageBoxButton.OK,MessageBoxImage.Error); } }
        /// <summary>
        /// The mutex is owned until app.Run returns; a second instance sees created as false and
        /// exits. The handler marks UI-thread exceptions as handled, including Store rule
        /// violations, so they show as warnings without closing the app.
        /// </summary>
        private static void Run() { bool created; using(var once=new Mutex(true,@"Local\EltedorNexusStandaloneDemoV1",out created)) { if(!created){ MessageBox.Show("La demo ya está abierta. Volvé a su ventana para continuar.","Nexus Demo"); return; } var app=new Application(); using(var s=Assembly.GetExecutingAssembly().GetManifestResourceStream("Theme.xaml")) app.Resources.MergedDictionaries.Add((ResourceDictionary)System.Windows.Markup.XamlReader.Load(s)); app.DispatcherUnhandledException+=(o,e)=>{MessageBox.Show("La operación no pudo completarse. Cerrá y abrí la demo si el problema continúa.\n\n"+e.Exception.Message,"Nexus Demo",MessageBoxButton.OK,MessageBoxImage.Warning);e.Handled=true;}; app.Run(new MainWindow()); } }
    }
}
