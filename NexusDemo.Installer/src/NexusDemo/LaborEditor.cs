/*
 * Builds a WPF form that shows one labour profile and turns the user's edits back into a new
 * profile that has passed validation. The constructor fills every control from the given profile,
 * or from the defaults when none is passed, and appends captions and controls to Content in
 * display order; the caller must place Content in a window. Collect reads every control back and
 * throws on text it cannot parse. It then passes the result to LaborProfiles.Validate, so any
 * profile it returns has already met every rule.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NexusDemo
{
    public sealed class LaborEditor
    {
        /// <summary>
        /// Each combo box lists fixed display strings. Collect stores the selected string itself,
        /// except for country and rest, which it maps by index.
        /// </summary>
        ComboBox country, regime, payment, activity, shift, rest, premium;
        TextBox hours, weekly, dates;
        DatePicker effective;
        CheckBox[] days;
        CheckBox acknowledge;

        static TextBlock Label(string text, int size = 13)
        {
            return new TextBlock {
                Text = text, FontSize = size, Foreground = (Brush)new BrushConverter().ConvertFromString("#344761"),
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 7)
            };
        }
        /// <summary>
        /// Adds a caption and a combo box to Content and returns the box. A stored value that is
        /// not among the choices, such as the empty strings of a new profile, leaves the box
        /// unselected, and Validate then rejects it until the user picks one.
        /// </summary>
        ComboBox Pick(string label, string[] values, string selected)
        {
            Content.Children.Add(Label(label));
            var c = new ComboBox {
                ItemsSource = values, SelectedItem = values.Contains(selected) ? selected : null
            };
            System.Windows.Automation.AutomationProperties.SetName(c, label);
            Content.Children.Add(c);
            return c;
        }
        TextBox Input(string label, string value)
        {
            Content.Children.Add(Label(label));
            var t = new TextBox { Text = value, MaxLength = 400 };
            System.Windows.Automation.AutomationProperties.SetName(t, label);
            Content.Children.Add(t);
            return t;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so Pick and Input can already append
        /// to this panel from there.
        /// </summary>
        public StackPanel Content = new StackPanel();
        public LaborEditor(LaborProfile value)
        {
            LaborProfile p = value ?? LaborProfiles.New();
            Content.Children.Add(Label("Configuración inicial de la instalación", 24));
            Content.Children.Add(Label("Estos parámetros se guardan para esta instalación. No certifican cumplimiento ni activan cálculos de nómina en la demo. Vacaciones actuales siguen siendo ilustrativas."));
            // The profile stores the codes CR or COL while the list shows full names, so the value
            // is translated both ways; any other code selects nothing.
            country = Pick("País", new[] { "Costa Rica (CR)", "Colombia (COL)" }, p.Country == "CR" ? "Costa Rica (CR)" : p.Country == "COL" ? "Colombia (COL)" : "");
            regime = Pick("Régimen laboral", new[] { "Privado general", "Público / especial" }, p.Regime);
            payment = Pick("Modalidad de pago", new[] { "Mensual", "Quincenal", "Semanal" }, p.Payment);
            activity = Pick("Actividad (requerida para Costa Rica)", new[] { "Comercio", "No comercio" }, p.Activity);
            shift = Pick("Tipo de jornada", new[] { "Diurna", "Mixta", "Nocturna", "Rotativa / especial" }, p.Shift);
            // Invariant formatting writes 7.5 as "7.5" on any machine culture, which matches how
            // Collect parses it back.
            hours = Input("Horas ordinarias diarias pactadas", p.DailyHours.ToString(CultureInfo.InvariantCulture));
            weekly = Input("Horas ordinarias semanales pactadas", p.WeeklyHours.ToString(CultureInfo.InvariantCulture));
            Content.Children.Add(Label("Días habituales de trabajo (el descanso no debe estar marcado)"));
            var dayPanel = new WrapPanel();
            days = new CheckBox[7];
            string[] names = { "Dom", "Lun", "Mar", "Mié", "Jue", "Vie", "Sáb" };
            for (int i = 0; i < 7; i++)
            {
                // Bit i of WorkDaysMask stands for names[i], with Sunday as bit 0; the default
                // mask 62 (binary 0111110) checks Lun through Vie.
                days[i] = new CheckBox { Content = names[i], IsChecked = (p.WorkDaysMask & (1 << i)) != 0, Margin = new Thickness(0, 7, 15, 7) };
                dayPanel.Children.Add(days[i]);
            }
            Content.Children.Add(dayPanel);
            // RestDay indexes the same Sunday-first order as the day boxes; a stored value outside
            // 0 to 6 would throw IndexOutOfRangeException here.
            rest = Pick("Descanso semanal pactado", new[] { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" }, new[] { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" }[p.RestDay]);
            premium = Pick("Colombia: política referencial de recargo", new[] { "Gradual", "100% anticipado" }, p.ColombiaPremiumPolicy);
            Content.Children.Add(Label("Referencia COL: 80% desde 01/07/2025, 90% desde 01/07/2026 y 100% desde 01/07/2027 (Ley 2466, art. 14). CR: feriados dependen de modalidad de pago, actividad y obligatoriedad. Las reglas deberán revisarse por fecha y caso antes de liquidar.", 12));
            dates = Input("Días adicionales de empresa: fechas AAAA-MM-DD separadas por coma (opcionales)", string.Join(", ", p.AdditionalCompanyDays.Select(d => d.ToString("yyyy-MM-dd"))));
            Content.Children.Add(Label("Estas fechas son libres empresariales pendientes de clasificación; no se convierten en feriados nacionales ni generan recargos automáticamente.", 12));
            Content.Children.Add(Label("Vigencia de esta configuración"));
            effective = new DatePicker { SelectedDate = p.EffectiveFrom, Foreground = Brushes.Black };
            System.Windows.Automation.AutomationProperties.SetName(effective, "Vigencia de configuración");
            Content.Children.Add(effective);
            Content.Children.Add(Label("Saldos separados: vacaciones, descanso semanal, permisos y compensatorios. No se sustituyen entre sí. La futura liquidación debe conservar horas, base salarial, recargos, descanso y versión normativa por separado."));
            acknowledge = new CheckBox { Content = new TextBlock { Text = "Entiendo que este perfil queda pendiente de revisión laboral y que la demo no calcula pagos legales.", TextWrapping = TextWrapping.Wrap }, IsChecked = p.AcknowledgedDemoScope, Margin = new Thickness(0, 16, 0, 16) };
            Content.Children.Add(acknowledge);
        }

        public LaborProfile Collect()
        {
            // Starts from New() so the fields the form does not show, such as Version,
            // SeparateBalances, ReviewStatus and ReferencePack, keep the values Validate requires.
            var p = LaborProfiles.New();
            p.Country = country.SelectedIndex == 0 ? "CR" : country.SelectedIndex == 1 ? "COL" : "";
            p.Regime = regime.SelectedItem as string;
            p.Payment = payment.SelectedItem as string;
            p.Activity = activity.SelectedItem as string;
            p.Shift = shift.SelectedItem as string;
            decimal d;
            // Commas become points, so "7,5" parses as 7.5 under the invariant culture;
            // non-numeric text throws here, before any range check.
            if (!decimal.TryParse(hours.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                throw new InvalidOperationException("Horas diarias inválidas.");
            p.DailyHours = d;
            if (!decimal.TryParse(weekly.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                throw new InvalidOperationException("Horas semanales inválidas.");
            p.WeeklyHours = d;
            p.WorkDaysMask = 0;
            // Rebuilds the mask from the boxes: checking Lun, Mar and Vie gives 2 + 4 + 32 = 38.
            for (int i = 0; i < 7; i++) if (days[i].IsChecked == true) p.WorkDaysMask |= 1 << i;
            // SelectedIndex is -1 when no rest day is chosen, and Validate rejects that.
            p.RestDay = rest.SelectedIndex;
            p.ColombiaPremiumPolicy = premium.SelectedItem as string;
            // An empty date picker yields year 1, which fails Validate's year check.
            p.EffectiveFrom = effective.SelectedDate ?? DateTime.MinValue;
            // Pieces that are empty or only spaces are dropped, so blank text or a trailing ", "
            // gives no date; any other piece not in yyyy-MM-dd form makes ParseExact throw.
            p.AdditionalCompanyDays = dates.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToList();
            p.AcknowledgedDemoScope = acknowledge.IsChecked == true;
            p.SavedAt = DateTime.Now;
            LaborProfiles.Validate(p);
            return p;
        }
    }
}
