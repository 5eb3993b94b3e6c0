/*
 * Defines the saved labour profile, the rules every profile must meet, its XML load and save, and
 * the copy of the demo into a new folder. New supplies defaults and Validate enforces the rules.
 * Load, Save and Install each call Validate, so no invalid profile is read back, written or
 * installed. Install writes everything into a uniquely named staging folder beside the target and
 * moves it into place only after every file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace NexusDemo
{
    /// <summary>
    /// XmlSerializer writes every public read-write property as an element, so renaming a property
    /// changes the XML it reads and writes.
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
        /// Bit i marks a work day, with Sunday as bit 0; 127 sets all seven bits.
        /// </summary>
        public int WorkDaysMask { get; set; }
        /// <summary>
        /// Uses the same Sunday-first index from 0 to 6; it must not be a set bit of WorkDaysMask.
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
        public static string AppPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); } }
        /// <summary>
        /// The empty selections fail Validate until the user picks them; mask 62 with RestDay 0
        /// gives Monday to Friday with Sunday off.
        /// </summary>
        public static LaborProfile New() { return new LaborProfile { Version = 1, Country = "", Regime = "", Payment = "", Activity = "", Shift = "", DailyHours = 8, WeeklyHours = 40, WorkDaysMask = 62, RestDay = 0, EffectiveFrom = DateTime.Today, ColombiaPremiumPolicy = "Gradual", AdditionalCompanyDays = new List<DateTime>(), SeparateBalances = true, ReviewStatus = "PendingLegalReview", ReferencePack = "CR-COL-reference-2026-11-01" }; }
        /// <summary>
        /// Throws InvalidDataException with a user-facing message at the first broken rule, checked
        /// in this order; it never changes the profile.
        /// </summary>
        public static void Validate(LaborProfile p)
        {
            if (p == null || p.Version != 1) throw new InvalidDataException("Perfil laboral incompatible.");
            if (p.Country != "CR" && p.Country != "COL") throw new InvalidDataException("Seleccioná Costa Rica o Colombia.");
            if (p.Regime != "Privado general" && p.Regime != "Público / especial") throw new InvalidDataException("Seleccioná el régimen laboral.");
            if (!new[] { "Mensual", "Quincenal", "Semanal" }.Contains(p.Payment)) throw new InvalidDataException("Seleccioná la modalidad de pago.");
            // Activity is required only for CR; for COL any value, even null, passes.
            if (p.Country == "CR" && !new[] { "Comercio", "No comercio" }.Contains(p.Activity)) throw new InvalidDataException("Para Costa Rica indicá si la actividad es comercial.");
            if (!new[] { "Diurna", "Mixta", "Nocturna", "Rotativa / especial" }.Contains(p.Shift)) throw new InvalidDataException("Seleccioná la jornada.");
            // Zero fails and the upper bounds are inclusive: 12 daily and 72 weekly hours pass,
            // while 12.5 daily fails.
            if (p.DailyHours <= 0 || p.DailyHours > 12 || p.WeeklyHours <= 0 || p.WeeklyHours > 72) throw new InvalidDataException("Revisá las horas de la jornada. Guardar un horario no certifica su legalidad.");
            // Mask 62 with RestDay 0 gives 62 & 1 = 0 and passes; RestDay 1 gives 62 & 2 = 2 and
            // fails, because Monday would be both a work day and the rest day.
            if (p.WorkDaysMask < 1 || p.WorkDaysMask > 127 || p.RestDay < 0 || p.RestDay > 6 || ((p.WorkDaysMask & (1 << p.RestDay)) != 0)) throw new InvalidDataException("Marcá días de trabajo y dejá el descanso semanal fuera de ellos.");
            if (p.EffectiveFrom.Year < 2025 || p.EffectiveFrom.Year > 2100) throw new InvalidDataException("Revisá la fecha de vigencia.");
            if (p.ColombiaPremiumPolicy != "Gradual" && p.ColombiaPremiumPolicy != "100% anticipado") throw new InvalidDataException("Seleccioná la política de recargo de Colombia.");
            // Rejects a null list, more than 60 dates, or a repeated date; ParseExact yields
            // midnight, so the same day typed twice compares equal and counts as a duplicate.
            if (p.AdditionalCompanyDays == null || p.AdditionalCompanyDays.Count > 60 || p.AdditionalCompanyDays.Distinct().Count() != p.AdditionalCompanyDays.Count) throw new InvalidDataException("Revisá las fechas adicionales de empresa.");
            if (!p.SeparateBalances || !p.AcknowledgedDemoScope) throw new InvalidDataException("Confirmá la separación de saldos y el alcance de demostración.");
            // Both values come only from New(), so a saved file with either one changed fails to
            // load.
            if (p.ReviewStatus != "PendingLegalReview" || p.ReferencePack != "CR-COL-reference-2026-11-01") throw new InvalidDataException("Las reglas de esta demo deben conservar el estado de revisión pendiente.");
        }
        public static LaborProfile Load(string path)
        {
            // A missing file is not an error: the caller gets null and must handle it.
            if (!File.Exists(path)) return null;
            // DTDs are refused and external resolution is off; the character cap stops an
            // oversized document with an exception.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 262144 };
            using (XmlReader r = XmlReader.Create(path, settings)) {
                // Malformed XML makes Deserialize throw; well-formed XML still fails if any
                // Validate rule is broken.
                var p = (LaborProfile)new XmlSerializer(typeof(LaborProfile)).Deserialize(r);
                Validate(p);
                return p;
            }
        }
        public static void Save(LaborProfile p, string path)
        {
            Validate(p);
            // The temp file sits beside the destination, so the later replace or move stays in one
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            XmlWriterSettings w = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            // The writer is disposed before the replace, so the temp file is complete and closed
            // by then.
            using (XmlWriter x = XmlWriter.Create(tmp, w)) new XmlSerializer(typeof(LaborProfile)).Serialize(x, p);
            if (File.Exists(path)) {
                // Keeps the prior file under a UTC timestamp with milliseconds, so saves within
                // the same second still get distinct backup names.
                string backup = path + ".previous-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
                File.Replace(tmp, path, backup);
            } else File.Move(tmp, path);
        }
    }
}

namespace NexusDemo
{
    public static class DemoInstall
    {
        /// <summary>
        /// Every check runs before anything is created, so a rejected call writes nothing to disk.
        /// </summary>
        public static void Install(string target, LaborProfile profile, byte[] application, byte[] config)
        {
            LaborProfiles.Validate(profile);
            // Resolves relative paths against the current directory; for example, C:\ trims to C:,
            // equals its own root, and is refused.
            string full = Path.GetFullPath(target);
            // Root drives are never a valid demo directory. A fresh or empty selected
            // folder is the only overwrite boundary; existing nonempty folders fail closed.
            if (full.TrimEnd(Path.DirectorySeparatorChar) == Path.GetPathRoot(full).TrimEnd(Path.DirectorySeparatorChar)) throw new InvalidOperationException("Elegí una carpeta propia para la demo.");
            if (Directory.Exists(full) && Directory.EnumerateFileSystemEntries(full).Any()) throw new InvalidOperationException("La carpeta debe estar vacía. El instalador no reemplaza archivos existentes.");
            // Windows executables begin with the bytes MZ, so this rejects an empty or wrong
            // application payload; the config is only checked for null.
            if (application == null || application.Length < 2 || application[0] != 'M' || application[1] != 'Z' || config == null) throw new InvalidDataException("El paquete de aplicación está incompleto.");
            string parent = Path.GetDirectoryName(full.TrimEnd(Path.DirectorySeparatorChar));
            Directory.CreateDirectory(parent);
            // The stage is a sibling of the target, so Directory.Move, which cannot cross volumes,
            // can rename it into place.
            string stage = Path.Combine(parent, ".nexus-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stage);
            try {
                File.WriteAllBytes(Path.Combine(stage, "Nexus-Demo.exe"), application);
                File.WriteAllBytes(Path.Combine(stage, "Nexus-Demo.exe.config"), config);
                // Save validates again and writes through a temp file, which is why the cleanup
                // list includes the .tmp name.
                LaborProfiles.Save(profile, Path.Combine(stage, LaborProfiles.FileName));
                File.WriteAllText(Path.Combine(stage, "LEEME-INSTALACION.txt"), "Nexus Demo 0.3.0. Abrí Nexus-Demo.exe. Perfil laboral guardado con revisión pendiente. No calcula nómina legal. No se crearon servicios, accesos directos ni entradas de registro. Para retirar la demo, cerrala y eliminá esta carpeta. El estado sintético se conserva por separado en LocalAppData/Eltedor/NexusDemo-Standalone-v1.\r\n");
                // Only remove the verified empty placeholder directory. Never delete a populated folder.
                if (Directory.Exists(full)) Directory.Delete(full, false);
                // Directory.Move fails if the destination exists, and the empty-folder delete
                // above is what clears the way.
                Directory.Move(stage, full);
            } catch {
                // Cleanup removes only the files this method writes and deletes the stage only
                // when nothing else remains in it; the original exception is then rethrown to the
                // caller.
                if (Directory.Exists(stage)) { foreach (string name in new[] { "Nexus-Demo.exe", "Nexus-Demo.exe.config", LaborProfiles.FileName, LaborProfiles.FileName + ".tmp", "LEEME-INSTALACION.txt" }) { string p = Path.Combine(stage, name); if (File.Exists(p)) File.Delete(p); } if (!Directory.EnumerateFileSystemEntries(stage).Any()) Directory.Delete(stage, false); }
                throw;
            }
        }
    }
}
