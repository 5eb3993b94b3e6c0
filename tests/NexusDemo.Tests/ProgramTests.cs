/*
 * Exercises `Store`, `PeopleDocuments`, `LaborProfiles` and `MotionPreferences` from the program
 * assembly. Most tests work on in-memory state from `Store.Seed`. Those that touch disk write
 * under a per-test GUID temp folder that `Dispose` deletes. Each test changes state through
 * `Store` calls and then checks statuses, balances, activity messages, or the exact Spanish
 * message of the exception `Store` throws.
 */
using System;
using System.IO;
using System.Linq;
using NexusDemo;
using Xunit;

/// <summary>
/// The program's jobs through the calls that MainWindow makes, each on a temp folder of its own,
/// never the real state under LocalAppData; then the Store rules that those jobs rest on.
/// </summary>
public class ProgramTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so no two tests share a folder.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nexus-" + Guid.NewGuid().ToString("N"))).FullName;
    public void Dispose() { Directory.Delete(dir, true); }

    [Fact]
    public void StateIsSeededWhenAbsentAndLoadsBackAsSaved()
    {
        var path = Path.Combine(dir, "synthetic-state.xml");
        // The file does not exist yet, so `Load` returns seeded state, which the next line expects
        // to hold 12 people.
        var state = Store.Load(path);
        Assert.Equal(12, state.People.Count);
        var person = Store.AddSyntheticPerson(state);
        Store.Save(state, path);
        var loaded = Store.Load(path);
        // `Person` looks up by `Id`, so this proves the added person survived `Save` and `Load`
        // with its name.
        Assert.Equal("Persona Demo 13", Store.Person(loaded, person.Id).Name);
        Assert.Equal(state.Journeys.Count, loaded.Journeys.Count);
        // Activity messages are compared in order, so `Save` and `Load` keep their sequence.
        Assert.Equal(state.Activity.Select(e => e.Message), loaded.Activity.Select(e => e.Message));
    }

    [Fact]
    public void NewPersonBecomesActiveWhenOnboardingCloses()
    {
        var state = Store.Seed();
        var person = Store.AddSyntheticPerson(state);
        Assert.Equal("Ingreso", person.Status);
        // `Single` also asserts that adding a person created exactly one journey for them.
        var journey = state.Journeys.Single(j => j.PersonId == person.Id);
        // Every step index is marked done before closing, since `FinishJourney` refuses open
        // steps.
        for (int i = 0; i < journey.Steps.Count; i++) Store.SetStep(state, journey.Id, i, true);
        Store.FinishJourney(state, journey.Id);
        Assert.Equal("Activo", person.Status);
        // The closing message is at index 0, so the newest activity is first.
        Assert.Equal("Onboarding cerrado · " + person.Name, state.Activity[0].Message);
    }

    [Fact]
    public void ApprovedVacationLowersTheBalanceAndRejectedDoesNot()
    {
        var state = Store.Seed();
        var person = state.People[2];
        // Seeded `People[2]` starts at 17 days.
        Assert.Equal(17, person.VacationDays);
        var approved = Store.CreateRequest(state, person.Id, "Vacaciones", DateTime.Today.AddDays(1), 5, "Viaje");
        var rejected = Store.CreateRequest(state, person.Id, "Vacaciones", DateTime.Today.AddDays(10), 2, "Descanso");
        // `Decide` trims the note, as the assertion on `Decision` shows.
        Store.Decide(state, approved.Id, true, " Aprobada por el equipo ");
        Store.Decide(state, rejected.Id, false, "Fechas ocupadas");
        // Only the approved 5 days are taken off: 17 − 5 = 12. The rejected 2 days are not.
        Assert.Equal(12, person.VacationDays);
        Assert.Equal("Aprobada por el equipo", approved.Decision);
        Assert.Equal("Rechazada", rejected.Status);
    }

    [Fact]
    public void ClosedExitArchivesThePerson()
    {
        var state = Store.Seed();
        var person = state.People[2];
        Store.StartExit(state, person.Id);
        // `StartExit` appends the exit journey, so it is the last one.
        var exit = state.Journeys.Last();
        for (int i = 0; i < exit.Steps.Count; i++) Store.SetStep(state, exit.Id, i, true);
        Store.FinishJourney(state, exit.Id);
        Assert.Equal("Archivado", person.Status);
    }

    [Fact]
    public void EnrolledPersonCompletesTheCourse()
    {
        var state = Store.Seed();
        var course = state.Courses[2];
        // The value 1 is the person id used for both enrolment and completion.
        Store.Enroll(state, course.Id, 1);
        Store.CompleteCourse(state, course.Id, 1);
        Assert.Contains(1, course.Enrolled);
        Assert.Contains(1, course.Finished);
    }

    [Fact]
    public void CertificateIsDraftedAndItsHtmlEscapesMarkup()
    {
        var person = Store.Seed().People[0];
        person.Name = "Alma <b>Solís</b> & Co";
        // Seniority is calendar-based: 2023-03-15 to 2024-03-15 is 1 year, to 2024-04-15 is 1
        // month, and then 25 days reach 2024-05-10. `ParseSalary` reads the comma as the decimal
        // separator, giving 1500.50, shown as "1.500,50".
        var text = PeopleDocuments.Create(person, new DateTime(2023, 3, 15), new DateTime(2024, 5, 10), PeopleDocuments.ParseSalary("1500,5"), "USD", "Mensual");
        Assert.Contains("Antigüedad calendario a la emisión: 1 año, 1 mes y 25 días.", text);
        Assert.Contains("Salario bruto informado: USD 1.500,50.", text);
        var html = PeopleDocuments.Html(text);
        // `<`, `>` and `&` in the name are escaped, so no markup reaches the HTML.
        Assert.Contains("Alma &lt;b&gt;Solís&lt;/b&gt; &amp; Co", html);
        Assert.DoesNotContain("<b>", html);
    }

    [Fact]
    public void LaborProfileSavedTwiceKeepsOneBackupAndLoadsBack()
    {
        var path = Path.Combine(dir, LaborProfiles.FileName);
        var profile = LaborProfiles.New();
        profile.Country = "CR"; profile.Regime = "Privado general"; profile.Payment = "Quincenal"; profile.Activity = "Comercio"; profile.Shift = "Mixta"; profile.AcknowledgedDemoScope = true;
        LaborProfiles.Save(profile, path);
        // The second `Save` overwrites an existing file, which is when a ".previous-*" backup is
        // made; `Assert.Single` requires exactly one.
        profile.DailyHours = 7.5m;
        LaborProfiles.Save(profile, path);
        Assert.Single(Directory.GetFiles(dir, LaborProfiles.FileName + ".previous-*"));
        Assert.Equal(7.5m, LaborProfiles.Load(path).DailyHours);
    }

    [Fact]
    public void MotionSettingRoundTrips()
    {
        var path = Path.Combine(dir, "ui-motion.txt");
        // A missing file reads as false.
        Assert.False(MotionPreferences.Load(path));
        MotionPreferences.Save(path, true);
        Assert.True(MotionPreferences.Load(path));
        MotionPreferences.Save(path, false);
        Assert.False(MotionPreferences.Load(path));
    }

    [Fact]
    public void RestoreBringsBackTheSeedAfterChanges()
    {
        var path = Path.Combine(dir, "synthetic-state.xml");
        var state = Store.Load(path);
        Store.AddSyntheticPerson(state);
        Store.StartExit(state, 1);
        Store.Save(state, path);
        // Saving a fresh seed over the changed file is the restore. Afterwards the added person,
        // the exit journey and their activity entries are gone.
        Store.Save(Store.Seed(), path);
        var loaded = Store.Load(path);
        Assert.Equal(12, loaded.People.Count);
        Assert.Equal(3, loaded.Journeys.Count);
        Assert.Single(loaded.Activity);
    }

    [Fact]
    public void CreateRequestCountsPendingDaysAndRefusesOverlaps()
    {
        var state = Store.Seed();
        int id = state.People[2].Id;
        Store.CreateRequest(state, id, "Vacaciones", DateTime.Today.AddDays(1), 10, "Primera");
        // Pending days count against the balance: 10 pending + 8 = 18, which exceeds 17.
        Assert.Equal("El saldo no alcanza al considerar las solicitudes pendientes.", Assert.Throws<InvalidOperationException>(() => Store.CreateRequest(state, id, "Vacaciones", DateTime.Today.AddDays(20), 8, "Excede")).Message);
        // 10 + 2 = 12 fits the balance, so the overlap rule is what refuses this request: it
        // starts on day 10, inside days 1 to 10.
        Assert.Equal("Las fechas se cruzan con otra solicitud de vacaciones.", Assert.Throws<InvalidOperationException>(() => Store.CreateRequest(state, id, "Vacaciones", DateTime.Today.AddDays(10), 2, "Cruza")).Message);
        // The first request covers days 1 to 10, so day 11 is free, and 10 + 7 uses the whole balance.
        Store.CreateRequest(state, id, "Vacaciones", DateTime.Today.AddDays(11), 7, "Contigua");
    }

    [Fact]
    public void FinishJourneyWaitsForEveryStepAndForAnExitsPendingRequests()
    {
        var state = Store.Seed();
        Store.StartExit(state, 1);
        var exit = state.Journeys.Last();
        // Only steps 0 to 2 are done, so step 3 stays open and closing is refused.
        for (int i = 0; i < 3; i++) Store.SetStep(state, exit.Id, i, true);
        Assert.Equal("Completá todos los pasos antes de cerrar.", Assert.Throws<InvalidOperationException>(() => Store.FinishJourney(state, exit.Id)).Message);
        Store.SetStep(state, exit.Id, 3, true);
        // Seeded request 101 of person 1 is still pending.
        Assert.Equal("Resolvé las solicitudes pendientes antes de simular la salida.", Assert.Throws<InvalidOperationException>(() => Store.FinishJourney(state, exit.Id)).Message);
        // Rejecting request 101 leaves person 1 with no pending request, so the exit closes.
        Store.Decide(state, 101, false, "Sale de la empresa");
        Store.FinishJourney(state, exit.Id);
    }

    [Fact]
    public void BrokenReferenceIsRefusedOnLoadAndOnSave()
    {
        var path = Path.Combine(dir, "synthetic-state.xml");
        var state = Store.Seed();
        Store.Save(state, path);
        // The saved XML is edited so that a `PersonId` points to 99, and `Load` must refuse the
        // dangling reference.
        File.WriteAllText(path, File.ReadAllText(path).Replace("<PersonId>4</PersonId>", "<PersonId>99</PersonId>"));
        Assert.Throws<InvalidDataException>(() => Store.Load(path));
        // The same broken reference made in memory is refused by `Save` as well.
        state.Requests[0].PersonId = 99;
        Assert.Throws<InvalidDataException>(() => Store.Save(state, path));
    }
}
