/*
 * The program's window, built in code like the installer: the sections on the left and the open
 * section beside them. The demo state is loaded once; each action runs its Store operation on it,
 * saves it at once to Store.FilePath and builds the open section again from the saved state. Store
 * refuses a broken rule by throwing, and Program's UI error handler shows its message, so the
 * window adds no checks of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NexusDemo
{
    public sealed class MainWindow : Window
    {
        /// <summary>
        /// Field initializers run before the constructor body, so state and paused are ready when
        /// the constructor's Show(0, true) builds the first section. Restaurar replaces this
        /// reference, and the click lambdas read the field when clicked, so they act on the new
        /// object.
        /// </summary>
        DemoState state = Store.Load(Store.FilePath);
        bool paused = MotionPreferences.Load(MotionPreferences.FilePath);
        /// <summary>
        /// The chosen row of each table or box by key, so that it stays chosen when its section is
        /// built again. Every person box shares the key "person" and lists state.People in order.
        /// </summary>
        readonly Dictionary<string, int> picks = new Dictionary<string, int>();
        /// <summary>
        /// Must keep the same order and count as sections: title i heads the panel built by
        /// sections[i], and nav button i opens both, eight of each.
        /// </summary>
        readonly string[] titles = { "Personas", "Solicitudes", "Ingresos y salidas", "Capacitación", "Documentos", "Perfil laboral", "Actividad", "Acerca de" };
        readonly Action<StackPanel>[] sections;
        readonly ContentControl host = new ContentControl();
        int current;

        public MainWindow()
        {
            // Assigned here rather than in a field initializer, because a field initializer cannot
            // refer to instance methods such as People.
            sections = new Action<StackPanel>[] { People, Requests, Journeys, Courses, Documents, Labor, Activity, About };
            Title = "Nexus Demo · datos ficticios"; Width = 1100; Height = 780; MinWidth = 820; MinHeight = 560;
            WindowStartupLocation = WindowStartupLocation.CenterScreen; Background = (Brush)new BrushConverter().ConvertFromString("#F5F6FA"); Foreground = Brushes.Black; FontFamily = new FontFamily("Segoe UI");
            var nav = new StackPanel { Width = 200, Margin = new Thickness(24, 28, 8, 24) };
            nav.Children.Add(new TextBlock { Text = "Nexus", FontSize = 29, FontWeight = FontWeights.SemiBold, Foreground = (Brush)new BrushConverter().ConvertFromString("#116A59"), Margin = new Thickness(0, 0, 0, 16) });
            for (int i = 0; i < titles.Length; i++) {
                // A for loop shares one variable across its iterations. Without this copy every
                // button would see i after the loop, which is 8, and Show(8) would index past both
                // arrays.
                int index = i;
                var open = Command(titles[i], () => Show(index, true));
                open.HorizontalContentAlignment = HorizontalAlignment.Left; open.Margin = new Thickness(0, 4, 0, 4);
                nav.Children.Add(open);
            }
            var root = new DockPanel();
            DockPanel.SetDock(nav, Dock.Left);
            root.Children.Add(nav);
            // The last child of a DockPanel fills the space left beside nav, so the scrolling
            // section area takes the rest of the window.
            root.Children.Add(new ScrollViewer { Content = host, Padding = new Thickness(32) });
            Content = root;
            Show(0, true);
        }
        /// <summary>
        /// Builds a section from the current state. The fade is the window's one animation and runs
        /// only while animations are not paused.
        /// </summary>
        void Show(int index, bool fade)
        {
            // Each call builds new controls and drops the old ones, so only what is held in state
            // and picks survives a rebuild; text typed but not yet used is lost.
            var panel = new StackPanel();
            panel.Children.Add(Text(titles[index], 24));
            sections[index](panel);
            // These assignments come after the builder runs, so a builder that throws leaves the
            // previous section showing and current unchanged.
            current = index;
            host.Content = panel;
            if (fade && !paused) host.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
        }
        void Apply(Action change)
        {
            // If change throws, the save and the rebuild are both skipped and the exception leaves
            // through the button's click.
            change();
            Store.Save(state, Store.FilePath);
            // Rebuilds without the fade, so an edit does not flash the section.
            Show(current, false);
        }

        void People(StackPanel p)
        {
            p.Children.Add(Table("person", new[] { "Nombre", "Equipo", "Rol", "Estado", "Vacaciones (días)" }, state.People.Select(x => new[] { x.Name, x.Team, x.Role, x.Status, x.VacationDays.ToString() })));
            // ChosenPersonId runs at click time, inside the change, and gives 0 when no row is
            // chosen; Store receives that 0 as it stands.
            p.Children.Add(Row(Command("Agregar persona ficticia", () => Apply(() => Store.AddSyntheticPerson(state))),
                Command("Iniciar salida de la persona elegida", () => Apply(() => Store.StartExit(state, ChosenPersonId())))));
        }
        void Requests(StackPanel p)
        {
            p.Children.Add(Table("request", new[] { "#", "Persona", "Tipo", "Inicio", "Cantidad", "Motivo", "Estado", "Decisión" }, state.Requests.Select(r => new[] { r.Id.ToString(), Store.Person(state, r.PersonId).Name, r.Kind, r.Start.ToString("dd/MM/yyyy"), r.Quantity.ToString(), r.Reason, r.Status, r.Decision })));
            // Read only when a button is clicked. The rebuild after Apply makes a new empty box,
            // so a note lasts for one decision.
            var note = Field(p, "Nota de la decisión sobre la solicitud elegida", new TextBox { MaxLength = 400 });
            // With no request chosen, Chosen returns null and the id passed to Store is 0.
            p.Children.Add(Row(Command("Aprobar", () => Apply(() => Store.Decide(state, Chosen("request", state.Requests)?.Id ?? 0, true, note.Text))),
                Command("Rechazar", () => Apply(() => Store.Decide(state, Chosen("request", state.Requests)?.Id ?? 0, false, note.Text)))));
            p.Children.Add(Text("Nueva solicitud", 18));
            // The box uses the shared "person" key, so a person chosen in Personas is already
            // selected here, and a choice here carries back to that table.
            PersonBox(p);
            var kind = Field(p, "Tipo", new ComboBox { ItemsSource = new[] { "Vacaciones", "Horas extra", "Gestión general", "Permiso" } });
            var start = Field(p, "Inicio", new DatePicker { SelectedDate = DateTime.Today });
            var quantity = Field(p, "Cantidad (días u horas, de 1 a 30)", new TextBox { Text = "1", MaxLength = 2 });
            var reason = Field(p, "Motivo", new TextBox { MaxLength = 400 });
            // Text that is not a number, or an empty date, reaches Store's own message on the range.
            p.Children.Add(Command("Crear solicitud", () => { int amount; int.TryParse(quantity.Text, out amount); Apply(() => Store.CreateRequest(state, ChosenPersonId(), kind.SelectedItem as string, start.SelectedDate ?? DateTime.MinValue, amount, reason.Text)); }));
        }
        void Journeys(StackPanel p)
        {
            var list = Table("journey", new[] { "#", "Persona", "Proceso", "Estado" }, state.Journeys.Select(j => new[] { j.Id.ToString(), Store.Person(state, j.PersonId).Name, j.Kind, j.Complete ? "Cerrado" : "Abierto" }));
            // Attached after Remember's own handler, and handlers run in the order attached, so
            // picks already holds the new row when the section is rebuilt. Remember sets the
            // restored index before either handler exists, so the rebuild does not trigger itself
            // again.
            list.SelectionChanged += delegate { Show(current, false); };
            p.Children.Add(list);
            var journey = Chosen("journey", state.Journeys);
            // Returning here means the steps and the close button exist only while a process is
            // chosen.
            if (journey == null) { p.Children.Add(Text("Elegí un proceso para ver sus pasos.")); return; }
            p.Children.Add(Text("Pasos · " + journey.Kind + " · " + Store.Person(state, journey.PersonId).Name, 18));
            for (int i = 0; i < journey.Steps.Count; i++) {
                // Same per-iteration copy as in the constructor, so each box passes its own step
                // index.
                int index = i;
                var box = new CheckBox { Content = journey.Steps[i].Name, IsChecked = journey.Steps[i].Done, Margin = new Thickness(0, 6, 0, 6) };
                // The box keeps showing the saved step until Store takes the change, so a refused
                // change leaves it as it was.
                box.Click += delegate { bool done = box.IsChecked == true; box.IsChecked = !done; Apply(() => Store.SetStep(state, journey.Id, index, done)); };
                p.Children.Add(box);
            }
            p.Children.Add(Command("Cerrar proceso", () => Apply(() => Store.FinishJourney(state, journey.Id))));
        }
        void Courses(StackPanel p)
        {
            p.Children.Add(Table("course", new[] { "Curso", "Tema", "Inscritas", "Completadas" }, state.Courses.Select(c => new[] { c.Name, c.Topic, c.Enrolled.Count.ToString(), c.Finished.Count.ToString() })));
            PersonBox(p);
            // Course and person are both read at click time; either one missing becomes id 0.
            p.Children.Add(Row(Command("Inscribir en el curso elegido", () => Apply(() => Store.Enroll(state, Chosen("course", state.Courses)?.Id ?? 0, ChosenPersonId()))),
                Command("Marcar el curso como completado", () => Apply(() => Store.CompleteCourse(state, Chosen("course", state.Courses)?.Id ?? 0, ChosenPersonId())))));
        }
        void Documents(StackPanel p)
        {
            // Drafting does not go through Apply. Neither state nor its file changes, and the
            // draft lives only in the text box until the section is rebuilt.
            PersonBox(p);
            var start = Field(p, "Fecha de ingreso", new DatePicker());
            var issue = Field(p, "Fecha de emisión", new DatePicker { SelectedDate = DateTime.Today });
            var salary = Field(p, "Salario bruto (sin separadores de miles, hasta dos decimales)", new TextBox { MaxLength = 16 });
            var currency = Field(p, "Moneda", new ComboBox { ItemsSource = new[] { "CRC", "COP", "USD", "EUR" } });
            var period = Field(p, "Periodicidad", new ComboBox { ItemsSource = new[] { "Mensual", "Quincenal", "Semanal", "Anual" } });
            var text = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 14, 0, 0), Padding = new Thickness(12) };
            // The handler reads text.Text when clicked, so it saves the draft exactly as it is
            // then shown.
            var save = Command("Guardar como página HTML", () => {
                var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Página HTML (*.html)|*.html", FileName = "constancia-demo.html" };
                // ShowDialog returns a nullable bool; comparing with true treats cancel and null
                // alike as no save.
                if (dialog.ShowDialog(this) == true) File.WriteAllText(dialog.FileName, PeopleDocuments.Html(text.Text));
            });
            // Enabled only after Create returns. If Create throws, the text and this button keep
            // their earlier state.
            save.IsEnabled = false;
            // An empty date reaches Tenure's message that the start cannot come after the issue.
            p.Children.Add(Row(Command("Redactar constancia", () => { text.Text = PeopleDocuments.Create(Chosen("person", state.People), start.SelectedDate ?? DateTime.MaxValue, issue.SelectedDate ?? DateTime.MinValue, PeopleDocuments.ParseSalary(salary.Text), currency.SelectedItem as string, period.SelectedItem as string); save.IsEnabled = true; }), save));
            p.Children.Add(text);
        }
        void Labor(StackPanel p)
        {
            // Read from disk each time the section opens. A missing file gives null, and the
            // editor falls back to New's defaults. A file that fails Validate makes Load throw, so
            // the previous section stays.
            var editor = new LaborEditor(LaborProfiles.Load(LaborProfiles.AppPath));
            var result = Text("");
            p.Children.Add(editor.Content);
            // Not routed through Apply: the profile lives in its own file beside the program, and
            // the demo state is neither changed nor saved. Collect and Save each validate, and
            // result changes only after both succeed.
            p.Children.Add(Command("Guardar perfil laboral", () => { LaborProfiles.Save(editor.Collect(), LaborProfiles.AppPath); result.Text = "Perfil laboral guardado con revisión pendiente en:\n" + LaborProfiles.AppPath; }));
            p.Children.Add(result);
        }
        void Activity(StackPanel p)
        {
            // Store.Log puts the newest entry first.
            p.Children.Add(Table("activity", new[] { "Hora", "Actividad" }, state.Activity.Select(e => new[] { e.At.ToString("dd/MM/yyyy HH:mm"), e.Message })));
        }
        void About(StackPanel p)
        {
            p.Children.Add(Text("Todos los datos de esta demo son ficticios: personas, solicitudes, procesos y cursos son sintéticos y no salen de esta computadora. Cada cambio se guarda al instante en:\n" + Store.FilePath));
            var motion = new CheckBox { Content = "Pausar animaciones", IsChecked = paused, Margin = new Thickness(0, 12, 0, 12) };
            // The new value is written at once and applies from the next Show; a fade already
            // running is not stopped.
            motion.Click += delegate { paused = motion.IsChecked == true; MotionPreferences.Save(MotionPreferences.FilePath, paused); };
            p.Children.Add(motion);
            p.Children.Add(Text("Podés volver a los datos iniciales cuando quieras; se pierden los cambios hechos en la demo."));
            // Seed's new state replaces the field, and Apply then saves it and rebuilds the
            // section from it.
            p.Children.Add(Command("Restaurar la demo", () => Apply(() => state = Store.Seed())));
        }

        T Chosen<T>(string key, List<T> items) where T : class
        {
            int i;
            // A missing key and index -1 both mean nothing is chosen and give null; otherwise the
            // stored index is used against the list passed in.
            return picks.TryGetValue(key, out i) && i >= 0 ? items[i] : null;
        }
        int ChosenPersonId() { return Chosen("person", state.People)?.Id ?? 0; }
        void Remember(string key, Selector selector)
        {
            int i;
            // Restores the remembered row only if it still exists. For example, a stored 3 with
            // two items becomes -1. The clamped value is written back, so Chosen sees the same
            // choice the control shows.
            selector.SelectedIndex = picks.TryGetValue(key, out i) && i < selector.Items.Count ? i : -1;
            picks[key] = selector.SelectedIndex;
            // Attached after the index is set, so restoring a choice raises no handler.
            selector.SelectionChanged += delegate { picks[key] = selector.SelectedIndex; };
        }
        ListView Table(string key, string[] headers, IEnumerable<string[]> rows)
        {
            var grid = new GridView();
            // Each row is a string array and the binding path "[i]" reads element i, so the row
            // arrays must follow the headers' order and count.
            for (int i = 0; i < headers.Length; i++) grid.Columns.Add(new GridViewColumn { Header = headers[i], DisplayMemberBinding = new Binding("[" + i + "]") });
            // ToList runs the row query once, so the table is a snapshot of state until the next
            // rebuild.
            var list = new ListView { View = grid, ItemsSource = rows.ToList(), MaxHeight = 340, Margin = new Thickness(0, 8, 0, 8) };
            Remember(key, list);
            return list;
        }
        void PersonBox(StackPanel p)
        {
            // Items follow state.People order, the same order Chosen indexes under the "person"
            // key.
            var box = Field(p, "Persona", new ComboBox { ItemsSource = state.People.Select(x => x.Name + " · " + x.Status).ToList() });
            Remember("person", box);
        }
        static T Field<T>(StackPanel p, string label, T control) where T : Control
        {
            p.Children.Add(Text(label));
            // The label text becomes the control's UI Automation name, so assistive tools announce
            // the field by its caption.
            AutomationProperties.SetName(control, label);
            control.HorizontalAlignment = HorizontalAlignment.Left; control.MinWidth = 320;
            p.Children.Add(control);
            return control;
        }
        static TextBlock Text(string text, int size = 13)
        {
            return new TextBlock { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap, Foreground = (Brush)new BrushConverter().ConvertFromString("#344761"), Margin = new Thickness(0, 12, 0, 7) };
        }
        static Button Command(string content, Action click)
        {
            var b = new Button { Content = content, Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 10, 10, 0) };
            b.Click += delegate { click(); };
            return b;
        }
        static StackPanel Row(params UIElement[] items)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var item in items) row.Children.Add(item);
            return row;
        }
    }
}
