/*
 * Tests the installer assembly, reached through the `Installer` extern alias so that its
 * `DemoInstall` and `LaborProfiles` types can sit beside the program's same-named `NexusDemo`
 * types in one test project. Each test gets its own temp folder from the field initializer, and
 * `Dispose` deletes it. Payload bytes come by reflection from the installer's `Installer` type.
 * One test installs, then checks the files, the refusal of a used folder or a bad payload, and
 * trailing-separator paths in both `Install` copies. The other changes one field of a valid
 * profile at a time and checks `Validate`'s message.
 */
extern alias Installer;
using System;
using System.IO;
using System.Linq;
using Xunit;
using DemoInstall = Installer::NexusDemo.DemoInstall;
using LaborProfile = Installer::NexusDemo.LaborProfile;
using LaborProfiles = Installer::NexusDemo.LaborProfiles;

/// <summary>
/// The installer's own DemoInstall and LaborProfiles, with the payloads that the built installer
/// carries, into a temp folder of each test's own.
/// </summary>
public class InstallerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh GUID-named folder; the
    /// "N" format gives 32 hex digits with no dashes.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nexus-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// The recursive delete also removes every folder and file that `Install` wrote during the
    /// test.
    /// </summary>
    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Finds the type named `Installer` in the assembly holding `DemoInstall` and invokes its
    /// static `Payload` with the resource name. If the type or method is absent, `GetType` returns
    /// null and the chained call throws, failing the test.
    /// </summary>
    static byte[] Payload(string name) { return (byte[])typeof(DemoInstall).Assembly.GetType("Installer").GetMethod("Payload").Invoke(null, new object[] { name }); }
    static LaborProfile Valid()
    {
        // `New()` plus these five fields is the passing baseline for Colombia that every `Refused`
        // case starts from.
        var p = LaborProfiles.New();
        p.Country = "COL"; p.Regime = "Privado general"; p.Payment = "Mensual"; p.Shift = "Diurna"; p.AcknowledgedDemoScope = true;
        return p;
    }

    [Fact]
    public void InstallsTheEmbeddedProgramIntoANewFolderAndRefusesAFullOne()
    {
        var target = Path.Combine(dir, "NexusDemo");
        DemoInstall.Install(target, Valid(), Payload("NexusPayload"), Payload("NexusConfig"));
        // Ordinal order makes the expected list culture-independent: "Nexus-Demo.exe" sorts before
        // "nexus-labor-profile.xml" because 'N' (0x4E) precedes 'n' (0x6E).
        Assert.Equal(new[] { "LEEME-INSTALACION.txt", "Nexus-Demo.exe", "Nexus-Demo.exe.config", "nexus-labor-profile.xml" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        // The installed executable must be byte-for-byte the program assembly these tests
        // reference, so the payload carries exactly that file.
        Assert.Equal(File.ReadAllBytes(typeof(NexusDemo.Store).Assembly.Location), File.ReadAllBytes(Path.Combine(target, "Nexus-Demo.exe")));
        Assert.Equal("COL", LaborProfiles.Load(Path.Combine(target, LaborProfiles.FileName)).Country);
        // A second install into the folder just filled is refused.
        Assert.Throws<InvalidOperationException>(() => DemoInstall.Install(target, Valid(), Payload("NexusPayload"), Payload("NexusConfig")));
        // A two-byte payload is rejected as bad data.
        Assert.Throws<InvalidDataException>(() => DemoInstall.Install(Path.Combine(dir, "Other"), Valid(), new byte[] { 1, 2 }, new byte[0]));
        // The failed calls left the first install's four files unchanged.
        Assert.Equal(4, Directory.GetFiles(target).Length);
        // A folder typed with a closing separator is the same folder, in both copies of Install.
        DemoInstall.Install(Path.Combine(dir, "Slash") + Path.DirectorySeparatorChar, Valid(), Payload("NexusPayload"), Payload("NexusConfig"));
        // The unaliased `NexusDemo.DemoInstall` takes the program's own `LaborProfile` type, so
        // the profile is loaded through the program's `LaborProfiles` from the file installed
        // above.
        NexusDemo.DemoInstall.Install(Path.Combine(dir, "Program") + Path.DirectorySeparatorChar, NexusDemo.LaborProfiles.Load(Path.Combine(target, LaborProfiles.FileName)), Payload("NexusPayload"), Payload("NexusConfig"));
        // Exactly three entries: the failed install left no "Other" folder, and each
        // trailing-separator path produced one plainly named folder.
        Assert.Equal(new[] { "NexusDemo", "Program", "Slash" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(4, Directory.GetFiles(Path.Combine(dir, "Program")).Length);
    }

    [Fact]
    public void ValidateHoldsTheFormsRules()
    {
        // Colombia needs no activity: Valid() leaves it empty.
        LaborProfiles.Validate(Valid());
        // Each case changes one field of the valid profile, so the exact message shows which rule
        // `Validate` applied.
        Refused("Seleccioná Costa Rica o Colombia.", p => p.Country = "");
        Refused("Para Costa Rica indicá si la actividad es comercial.", p => p.Country = "CR");
        Refused("Revisá las horas de la jornada. Guardar un horario no certifica su legalidad.", p => p.DailyHours = 12.5m);
        Refused("Marcá días de trabajo y dejá el descanso semanal fuera de ellos.", p => p.RestDay = 1);
        Refused("Revisá la fecha de vigencia.", p => p.EffectiveFrom = DateTime.MinValue);
        // The same date listed twice is refused.
        Refused("Revisá las fechas adicionales de empresa.", p => p.AdditionalCompanyDays.AddRange(new[] { DateTime.Today, DateTime.Today }));
        Refused("Confirmá la separación de saldos y el alcance de demostración.", p => p.AcknowledgedDemoScope = false);
        Refused("Las reglas de esta demo deben conservar el estado de revisión pendiente.", p => p.ReviewStatus = "Approved");
    }
    static void Refused(string message, Action<LaborProfile> change)
    {
        // A fresh profile per case keeps earlier changes from leaking into later ones.
        var p = Valid();
        change(p);
        // `Assert.Throws` returns the exception, so its message is compared exactly.
        Assert.Equal(message, Assert.Throws<InvalidDataException>(() => LaborProfiles.Validate(p)).Message);
    }
}
