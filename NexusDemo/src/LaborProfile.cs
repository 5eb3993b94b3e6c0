/*
 * Defines the saved labour profile and the rules it must meet, and stores it as XML. LaborEditor
 * builds a WPF form from an existing or default profile, and Collect reads the form back into a
 * new profile that must pass Validate. Save validates again before writing through a temporary
 * file and keeps the old file as a timestamped backup. Load validates after reading. DemoInstall
 * validates the profile, writes the program, its config, the profile and a readme into a staging
 * folder next to the target, and moves that folder into place only when the target is absent or
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace NexusDemo
{
    /// <summary>
    /// Public settable properties and the implicit parameterless constructor are what XmlSerializer
    /// needs to read and write this type.
    /// </summary>
    public class LaborProfile
    {
        public int Version { get; set; }
        public string Country { get; set; }
        public string Regime { get; set; }
        public string Payment { get; set; }
        public string Activity { get; set; }
        public string Shift { get; set; }
        public decimal DailyHours { get; set; }
        public decimal WeeklyHours { get; set; }
        /// <summary>
        /// Bit i stands for weekday i, with Sunday as bit 0 and Saturday as bit 6, matching the
        /// editor's checkbox order. For example, 62 sets bits 1 to 5, Monday to Friday.
        /// </summary>
        public int WorkDaysMask { get; set; }
        /// <summary>
        /// Same day index as the mask, 0 for Sunday through 6 for Saturday.
        /// </summary>
        public int RestDay { get; set; }
        public DateTime EffectiveFrom { get; set; }
        public string ColombiaPremiumPolicy { get; set; }
        public List<DateTime> AdditionalCompanyDays { get; set; }
        public bool SeparateBalances { get; set; }
        public bool AcknowledgedDemoScope { get; set; }
        public string ReviewStatus { get; set; }
        public DateTime SavedAt { get; set; }
        public string ReferencePack { get; set; }
    }
    public static class LaborProfiles
    {
        public const string FileName = "nexus-labor-profile.xml";
        /// <summary>
        /// The profile path beside the running program, the same file name the installer writes
        /// into the installed folder.
        /// </summary>
        public static string AppPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); } }
        public static LaborProfile New()
        {
            // These defaults do not pass Validate on their own: Country, Regime, Payment and Shift
            // are empty and AcknowledgedDemoScope is false. The caller must fill them in.
            // ReviewStatus and ReferencePack already hold the only values Validate accepts.
            return new LaborProfile { Version = 1, Country = "", Regime = "", Payment = "", Activity = "", Shift = "", DailyHours = 8m, WeeklyHours = 40m, WorkDaysMask = 62, RestDay = 0, EffectiveFrom = DateTime.Today, ColombiaPremiumPolicy = "Gradual", AdditionalCompanyDays = new List<DateTime>(), SeparateBalances = true, ReviewStatus = "PendingLegalReview", ReferencePack = "CR-COL-reference-2026-11-01" };
        }
        public static void Validate(LaborProfile p)
        {
            if (p == null || p.Version != 1) throw new InvalidDataException("Perfil laboral incompatible.");
            if (p.Country != "CR" && p.Country != "COL") throw new InvalidDataException("Seleccioná Costa Rica o Colombia.");
            if (p.Regime != "Privado general" && p.Regime != "Público / especial") throw new InvalidDataException("Seleccioná el régimen laboral.");
            if (!new[] { "Mensual", "Quincenal", "Semanal" }.Contains(p.Payment)) throw new InvalidDataException("Seleccioná la modalidad de pago.");
            // Activity is checked only for Costa Rica. For Colombia any value, including null, is
            // accepted.
            if (p.Country == "CR" && !new[] { "Comercio", "No comercio" }.Contains(p.Activity)) throw new InvalidDataException("Para Costa Rica indicá si la actividad es comercial.");
            if (!new[] { "Diurna", "Mixta", "Nocturna", "Rotativa / especial" }.Contains(p.Shift)) throw new InvalidDataException("Seleccioná la jornada.");
            if (p.DailyHours <= 0 || p.DailyHours > 12 || p.WeeklyHours <= 0 || p.WeeklyHours > 72) throw new InvalidDataException("Revisá las horas de la jornada. Guardar un horario no certifica su legalidad.");
            // The rest day's bit must be clear in the mask. With mask 62 and rest day 0, 62 & 1 is
            // 0 and passes; with rest day 1, 62 & 2 is 2 and fails. A mask of 127, every day, can
            // never pass.
            if (p.WorkDaysMask < 1 || p.WorkDaysMask > 127 || p.RestDay < 0 || p.RestDay > 6 || (p.WorkDaysMask & (1 << p.RestDay)) != 0) throw new InvalidDataException("Marcá días de trabajo y dejá el descanso semanal fuera de ellos.");
            // This range also rejects DateTime.MinValue, which Collect uses when no date is
            // picked.
            if (p.EffectiveFrom.Year < 2025 || p.EffectiveFrom.Year > 2100) throw new InvalidDataException("Revisá la fecha de vigencia.");
            if (p.ColombiaPremiumPolicy != "Gradual" && p.ColombiaPremiumPolicy != "100% anticipado") throw new InvalidDataException("Seleccioná la política de recargo de Colombia.");
            // Allows at most 60 dates, rejects a null list, and rejects repeats. Distinct compares
            // whole DateTime values, time included.
            if (p.AdditionalCompanyDays == null || p.AdditionalCompanyDays.Count > 60 || p.AdditionalCompanyDays.Distinct().Count() != p.AdditionalCompanyDays.Count) throw new InvalidDataException("Revisá las fechas adicionales de empresa.");
            if (!p.SeparateBalances || !p.AcknowledgedDemoScope) throw new InvalidDataException("Confirmá la separación de saldos y el alcance de demostración.");
            // A profile whose review status or reference pack differs from the fixed values is
            // refused, including one read from disk.
            if (p.ReviewStatus != "PendingLegalReview" || p.ReferencePack != "CR-COL-reference-2026-11-01") throw new InvalidDataException("Las reglas de esta demo deben conservar el estado de revisión pendiente.");
        }
        public static LaborProfile Load(string path)
        {
            if (!File.Exists(path)) return null;
            // Returns null only when the file is absent. DTDs are refused, no external resources
            // are resolved, and input is capped at 262144 characters. Malformed or oversized XML
            // makes the reader or serializer throw.
            using (var r = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 262144 }))
            {
                var p = (LaborProfile)new XmlSerializer(typeof(LaborProfile)).Deserialize(r);
                Validate(p); return p;
            }
        }
        public static void Save(LaborProfile p, string path)
        {
            // Validating first means an invalid profile never reaches the disk.
            Validate(p);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            // UTF-8 without a byte order mark. The using block closes the temporary file before it
            // is swapped in.
            using (var w = XmlWriter.Create(tmp, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                new XmlSerializer(typeof(LaborProfile)).Serialize(w, p);
            // An existing file is swapped out and kept as a backup named with a UTC timestamp to
            // the millisecond, so each save over an existing profile leaves one more backup beside
            // it.
            if (File.Exists(path)) { var previous = path + ".previous-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"); File.Replace(tmp, path, previous); }
            else File.Move(tmp, path);
        }
    }
    public static class DemoInstall
    {
        /// <summary>
        /// Checks run before anything is written: profile rules, the target path, the package
        /// bytes. Files go only into a uniquely named staging folder, which is renamed to the
        /// target as the last step.
        /// </summary>
        public static void Install(string target, LaborProfile profile, byte[] application, byte[] config)
        {
            LaborProfiles.Validate(profile);
            var full = Path.GetFullPath(target);
            var trimmed = full.TrimEnd(Path.DirectorySeparatorChar);
            var parent = Path.GetDirectoryName(trimmed);
            // Rejects a drive root. For example, "C:\" trims to "C:", which equals its own trimmed
            // root.
            if (trimmed == Path.GetPathRoot(full).TrimEnd(Path.DirectorySeparatorChar)) throw new InvalidOperationException("Elegí una carpeta propia para la demo.");
            // An existing folder is accepted only when it has no entries. It is then removed just
            // before the move.
            if (Directory.Exists(full) && Directory.EnumerateFileSystemEntries(full).Any()) throw new InvalidOperationException("La carpeta debe estar vacía. El instalador no reemplaza archivos existentes.");
            // Only the first two bytes of the program are checked, for "MZ". The config may be
            // empty but not null.
            if (application == null || application.Length < 2 || application[0] != 'M' || application[1] != 'Z' || config == null) throw new InvalidDataException("El paquete de aplicación está incompleto.");
            Directory.CreateDirectory(parent);
            // The staging folder is a sibling of the target, so both are under the same parent and
            // Directory.Move can rename it into place. The GUID keeps repeated or parallel
            // installs from sharing a folder name.
            var staging = Path.Combine(parent, ".nexus-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(staging);
            try {
                File.WriteAllBytes(Path.Combine(staging, "Nexus-Demo.exe"), application);
                File.WriteAllBytes(Path.Combine(staging, "Nexus-Demo.exe.config"), config);
                // Save validates again and writes through its own temporary file inside staging.
                LaborProfiles.Save(profile, Path.Combine(staging, LaborProfiles.FileName));
                File.WriteAllText(Path.Combine(staging, "LEEME-INSTALACION.txt"), "Nexus Demo 0.3.0. Abrí Nexus-Demo.exe. Perfil laboral guardado con revisión pendiente. No calcula nómina legal. No se crearon servicios, accesos directos ni entradas de registro. Para retirar la demo, cerrala y eliminá esta carpeta. El estado sintético se conserva por separado en LocalAppData/Eltedor/NexusDemo-Standalone-v1.\r\n");
                // Directory.Move needs a destination that does not exist, so the empty target is
                // deleted first. The non-recursive delete fails if anything appeared in it
                // meanwhile.
                if (Directory.Exists(full)) Directory.Delete(full, false);
                Directory.Move(staging, full);
            } catch {
                if (Directory.Exists(staging)) {
                    // Deletes only the file names this installer writes, including a leftover
                    // profile temporary file. The staging folder is removed only if nothing else
                    // remains, and the original exception is rethrown.
                    foreach (var name in new[] { "Nexus-Demo.exe", "Nexus-Demo.exe.config", LaborProfiles.FileName, LaborProfiles.FileName + ".tmp", "LEEME-INSTALACION.txt" }) {
                        var path = Path.Combine(staging, name); if (File.Exists(path)) File.Delete(path);
                    }
                    if (!Directory.EnumerateFileSystemEntries(staging).Any()) Directory.Delete(staging, false);
                }
                throw;
            }
        }
    }
    /// <summary>
    /// The constructor adds every control to Content in display order and keeps references in the
    /// fields so Collect can read them back.
    /// </summary>
    public sealed class LaborEditor
    {
        private ComboBox country, regime, payment, activity, shift, rest, premium;
        private TextBox hours, weekly, dates;
        private DatePicker effective;
        private CheckBox[] days;
        private CheckBox acknowledge;
        private static TextBlock Label(string text, int size=13) { return new TextBlock { Text=text, FontSize=size, Foreground=(Brush)new BrushConverter().ConvertFromString("#344761"), TextWrapping=TextWrapping.Wrap, Margin=new Thickness(0,12,0,7) }; }
        /// <summary>
        /// The given value is selected only if it is one of the options, so the empty defaults from
        /// New leave the box unselected. The label text also becomes the accessible name.
        /// </summary>
        private ComboBox Pick(string label,string[] values,string selected){ Content.Children.Add(Label(label)); var c=new ComboBox{ ItemsSource=values, SelectedItem=values.Contains(selected)?selected:null }; System.Windows.Automation.AutomationProperties.SetName(c,label); Content.Children.Add(c); return c; }
        private TextBox Input(string label,string value){ Content.Children.Add(Label(label)); var c=new TextBox{ Text=value, MaxLength=400 }; System.Windows.Automation.AutomationProperties.SetName(c,label); Content.Children.Add(c); return c; }
        /// <summary>
        /// The caller places this panel in its window. It is filled entirely by the constructor.
        /// </summary>
        public StackPanel Content = new StackPanel();
        /// <summary>
        /// A null profile is replaced by the defaults. Country codes are shown as full names, and
        /// each checkbox takes its state from the mask bit with the same index. RestDay indexes the
        /// day-name array directly, so it must be 0 to 6. Extra dates are shown as "yyyy-MM-dd"
        /// joined by commas, the format Collect parses back.
        /// </summary>
        public LaborEditor(LaborProfile value){ var p=value??LaborProfiles.New(); Content.Children.Add(Label("Configuración inicial de la instalación",24)); Content.Children.Add(Label("Estos parámetros se guardan para esta instalación. No certifican cumplimiento ni activan cálculos de nómina en la demo. Vacaciones actuales siguen siendo ilustrativas.",13)); country=Pick("País",new[]{"Costa Rica (CR)","Colombia (COL)"},p.Country=="CR"?"Costa Rica (CR)":p.Country=="COL"?"Colombia (COL)":""); regime=Pick("Régimen laboral",new[]{"Privado general","Público / especial"},p.Regime); payment=Pick("Modalidad de pago",new[]{"Mensual","Quincenal","Semanal"},p.Payment); activity=Pick("Actividad (requerida para Costa Rica)",new[]{"Comercio","No comercio"},p.Activity); shift=Pick("Tipo de jornada",new[]{"Diurna","Mixta","Nocturna","Rotativa / especial"},p.Shift); hours=Input("Horas ordinarias diarias pactadas",p.DailyHours.ToString(CultureInfo.InvariantCulture)); weekly=Input("Horas ordinarias semanales pactadas",p.WeeklyHours.ToString(CultureInfo.InvariantCulture)); Content.Children.Add(Label("Días habituales de trabajo (el descanso no debe estar marcado)",13)); var dayPanel=new WrapPanel(); days=new CheckBox[7]; var names=new[]{"Dom","Lun","Mar","Mié","Jue","Vie","Sáb"}; for(int i=0;i<7;i++){ days[i]=new CheckBox{Content=names[i],IsChecked=((p.WorkDaysMask&(1<<i))!=0),Margin=new Thickness(0,7,15,7)};dayPanel.Children.Add(days[i]);} Content.Children.Add(dayPanel); rest=Pick("Descanso semanal pactado",new[]{"Domingo","Lunes","Martes","Miércoles","Jueves","Viernes","Sábado"},new[]{"Domingo","Lunes","Martes","Miércoles","Jueves","Viernes","Sábado"}[p.RestDay]); premium=Pick("Colombia: política referencial de recargo",new[]{"Gradual","100% anticipado"},p.ColombiaPremiumPolicy); Content.Children.Add(Label("Referencia COL: 80% desde 01/07/2025, 90% desde 01/07/2026 y 100% desde 01/07/2027 (Ley 2466, art. 14). CR: feriados dependen de modalidad de pago, actividad y obligatoriedad. Las reglas deberán revisarse por fecha y caso antes de liquidar.",12)); dates=Input("Días adicionales de empresa: fechas AAAA-MM-DD separadas por coma (opcionales)",string.Join(", ",p.AdditionalCompanyDays.Select(d=>d.ToString("yyyy-MM-dd")))); Content.Children.Add(Label("Estas fechas son libres empresariales pendientes de clasificación; no se convierten en feriados nacionales ni generan recargos automáticamente.",12)); Content.Children.Add(Label("Vigencia de esta configuración",13)); effective=new DatePicker{ SelectedDate=p.EffectiveFrom, Foreground=Brushes.Black}; System.Windows.Automation.AutomationProperties.SetName(effective,"Vigencia de configuración"); Content.Children.Add(effective); Content.Children.Add(Label("Saldos separados: vacaciones, descanso semanal, permisos y compensatorios. No se sustituyen entre sí. La futura liquidación debe conservar horas, base salarial, recargos, descanso y versión normativa por separado.",13)); acknowledge=new CheckBox{ Content=new TextBlock{Text="Entiendo que este perfil queda pendiente de revisión laboral y que la demo no calcula pagos legales.",TextWrapping=TextWrapping.Wrap}, IsChecked=p.AcknowledgedDemoScope, Margin=new Thickness(0,16,0,16)}; Content.Children.Add(acknowledge); }
        /// <summary>
        /// Starts from New, so Version, SeparateBalances, ReviewStatus and ReferencePack always
        /// come from the defaults, not the form. Hours accept a comma as decimal mark, e.g. "7,5"
        /// gives 7.5. No selection gives index -1 or null, which Validate rejects. Empty date text
        /// gives an empty list, while a badly formed date makes ParseExact throw. Validate runs
        /// last, so a returned profile has passed every check.
        /// </summary>
        public LaborProfile Collect(){ var p=LaborProfiles.New(); p.Country=country.SelectedIndex==0?"CR":country.SelectedIndex==1?"COL":""; p.Regime=regime.SelectedItem as string; p.Payment=payment.SelectedItem as string; p.Activity=activity.SelectedItem as string; p.Shift=shift.SelectedItem as string; decimal d; if(!decimal.TryParse(hours.Text.Replace(',','.'),NumberStyles.Number,CultureInfo.InvariantCulture,out d)) throw new InvalidOperationException("Horas diarias inválidas."); p.DailyHours=d; if(!decimal.TryParse(weekly.Text.Replace(',','.'),NumberStyles.Number,CultureInfo.InvariantCulture,out d)) throw new InvalidOperationException("Horas semanales inválidas."); p.WeeklyHours=d; p.WorkDaysMask=0; for(int i=0;i<7;i++) if(days[i].IsChecked==true) p.WorkDaysMask |= (1<<i); p.RestDay=rest.SelectedIndex; p.ColombiaPremiumPolicy=premium.SelectedItem as string; p.EffectiveFrom=effective.SelectedDate??DateTime.MinValue; p.AdditionalCompanyDays=dates.Text.Split(new[]{','},StringSplitOptions.RemoveEmptyEntries).Select(s=>s.Trim()).Where(s=>s.Length>0).Select(s=>DateTime.ParseExact(s,"yyyy-MM-dd",CultureInfo.InvariantCulture)).ToList(); p.AcknowledgedDemoScope=acknowledge.IsChecked==true; p.SavedAt=DateTime.Now; LaborProfiles.Validate(p); return p; }
    }
}
