/*
 * Runs the installer window: it loads a theme from an embedded resource and shows a target-folder
 * box above the labour form. On click it collects the profile, reads the two embedded payloads and
 * hands everything to DemoInstall.Install. Any exception from those steps, including the
 * validation messages, appears in a message box, and the button stays enabled for another try.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using NexusDemo;

class Installer
{
    /// <summary>
    /// WPF requires the UI thread to be a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var app = new Application();
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Theme.xaml")) app.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(s));
        var window = new Window { Title = "Instalación · Nexus Demo 0.4.7", Width = 850, Height = 850, MinWidth = 670, MinHeight = 600, WindowStartupLocation = WindowStartupLocation.CenterScreen, Background = (Brush)new BrushConverter().ConvertFromString("#F5F6FA"), Foreground = Brushes.Black, FontFamily = new FontFamily("Segoe UI") };
        // Defaults to a per-user folder under local application data; the user may type any path,
        // which Install resolves and checks.
        var target = new TextBox { Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Eltedor", "NexusDemo"), Margin = new Thickness(0, 9, 0, 12) };
        // Passing null makes the form start from the LaborProfiles.New() defaults.
        var editor = new LaborEditor(null);
        var result = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 15, 0, 15) };
        var install = new Button { Content = "Instalar demo con esta configuración", HorizontalAlignment = HorizontalAlignment.Left, Background = (Brush)new BrushConverter().ConvertFromString("#116A59"), Foreground = Brushes.White, Margin = new Thickness(0, 12, 0, 0) };
        install.Click += delegate {
            try {
                var labor = editor.Collect();
                // Both payloads are read only after Collect succeeds, and a missing resource
                // surfaces through the same message box.
                DemoInstall.Install(target.Text, labor, Payload("NexusPayload"), Payload("NexusConfig"));
                // Disabled after success because the target folder is now populated, and Install
                // would refuse a second run into it.
                install.IsEnabled = false;
                result.Text = "Instalación completa. Perfil laboral guardado con revisión pendiente. Abrí Nexus-Demo.exe dentro de:\n" + Path.GetFullPath(target.Text) + "\nNo se modificaron accesos, servicios, registro ni datos existentes.";
            } catch (Exception ex) {
                MessageBox.Show(window, ex.Message, "No se realizó la instalación");
            }
        };
        var main = new StackPanel();
        main.Children.Add(new TextBlock { Text = "Nexus para Windows", FontSize = 29, FontWeight = FontWeights.SemiBold, Foreground = (Brush)new BrushConverter().ConvertFromString("#116A59") });
        main.Children.Add(new TextBlock { Text = "Instalador de demostración · datos ficticios · sin conexión a Nexus real", Margin = new Thickness(0, 10, 0, 18), TextWrapping = TextWrapping.Wrap });
        main.Children.Add(new TextBlock { Text = "Carpeta de instalación (nueva o vacía)" });
        main.Children.Add(target);
        main.Children.Add(editor.Content);
        main.Children.Add(install);
        main.Children.Add(result);
        window.Content = new ScrollViewer { Content = main, Padding = new Thickness(32) };
        app.Run(window);
    }
    /// <summary>
    /// Reads a named embedded resource fully into memory; a missing name throws instead of
    /// returning an empty array.
    /// </summary>
    public static byte[] Payload(string name)
    {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)) {
            if (s == null) throw new InvalidDataException("Falta un recurso del instalador.");
            using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
        }
    }
}
