/*
 * Holds the whole demo state as one object graph that is loaded from, checked against and written
 * atomically to an XML file. Every business rule is a static operation on that graph: it checks
 * its preconditions and throws before changing anything, then mutates the lists in place and adds
 * a line to the activity log through Log. Callers pass the same DemoState to every method and must
 * call Save themselves to persist changes. Status strings tie the operations together: journeys
 * move people between "Ingreso", "Activo" and "Archivado", and requests between "Pendiente",
 * "Aprobada" and "Rechazada".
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
    public class Person { public int Id { get; set; } public string Name { get; set; } public string Team { get; set; } public string Role { get; set; } public string Status { get; set; } public int VacationDays { get; set; } }
    /// <summary>
    /// Start plus Quantity days is the span that the vacation overlap check compares; for vacations
    /// Quantity is a number of days taken from the balance.
    /// </summary>
    public class Request { public int Id { get; set; } public int PersonId { get; set; } public string Kind { get; set; } public DateTime Start { get; set; } public int Quantity { get; set; } public string Reason { get; set; } public string Status { get; set; } public string Decision { get; set; } }
    public class Journey { public int Id { get; set; } public int PersonId { get; set; } public string Kind { get; set; } public bool Complete { get; set; } public List<Step> Steps { get; set; } }
    public class Step { public string Name { get; set; } public bool Done { get; set; } }
    public class Course { public int Id { get; set; } public string Name { get; set; } public string Topic { get; set; } public List<int> Enrolled { get; set; } public List<int> Finished { get; set; } }
    public class Entry { public DateTime At { get; set; } public string Message { get; set; } }
    /// <summary>
    /// Version must be 1 and every list non-null, or Validate rejects the graph both on load and
    /// before save.
    /// </summary>
    public class DemoState { public int Version { get; set; } public List<Person> People { get; set; } public List<Request> Requests { get; set; } public List<Journey> Journeys { get; set; } public List<Course> Courses { get; set; } public List<Entry> Activity { get; set; } }

    public static class Store
    {
        /// <summary>
        /// This is a per-user folder under local application data; Save creates it when it is
        /// missing.
        /// </summary>
        public static readonly string DirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltedor", "NexusDemo-Standalone-v1");
        public static readonly string FilePath = Path.Combine(DirectoryPath, "synthetic-state.xml");
        /// <summary>
        /// A missing file yields fresh Seed data. Otherwise the size check and reader settings cap
        /// the input at 5,000,000 characters and refuse DTDs and external resolution before
        /// deserializing. The result goes through Validate, so a file that parses but has broken
        /// references fails with InvalidDataException instead of being returned.
        /// </summary>
        public static DemoState Load(string path) { if (!File.Exists(path)) return Seed(); if (new FileInfo(path).Length > 5000000L) throw new InvalidDataException("El archivo de prueba excede el tamaño permitido."); var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 5000000L }; using (var reader = XmlReader.Create(path, settings)) { var s = (DemoState)new XmlSerializer(typeof(DemoState)).Deserialize(reader); Validate(s); return s; } }
        /// <summary>
        /// Runs in three stages: shape (version and non-null lists), then size limits and unique
        /// person ids, then references. Every request and journey must name an existing person,
        /// quantities must be at least 1 and balances not negative. Course lists are only checked
        /// for null.
        /// </summary>
        public static void Validate(DemoState s) { if (s == null || s.Version != 1 || s.People == null || s.Requests == null || s.Journeys == null || s.Courses == null || s.Activity == null) throw new InvalidDataException("Formato de demo incompatible."); if (s.People.Count > 500 || s.Requests.Count > 2000 || s.Journeys.Count > 1000 || s.People.Select(p => p.Id).Distinct().Count() != s.People.Count) throw new InvalidDataException("Archivo de demo inválido."); if (s.People.Any(p => p.Id < 1 || p.VacationDays < 0 || string.IsNullOrWhiteSpace(p.Name)) || s.Requests.Any(r => !s.People.Any(p => p.Id == r.PersonId) || r.Quantity < 1) || s.Journeys.Any(j => j.Steps == null || !s.People.Any(p => p.Id == j.PersonId)) || s.Courses.Any(c => c.Enrolled == null || c.Finished == null)) throw new InvalidDataException("Hay referencias de prueba inválidas."); }
        /// <summary>
        /// Validate runs first, so a rejected graph never reaches disk. The XML goes to a sibling
        /// .tmp file that then replaces the target, or is moved into place when there is none, so a
        /// failed write leaves the previous file intact.
        /// </summary>
        public static void Save(DemoState s, string path) { Validate(s); Directory.CreateDirectory(Path.GetDirectoryName(path)); string temp = path + ".tmp"; var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }; using (var writer = XmlWriter.Create(temp, settings)) new XmlSerializer(typeof(DemoState)).Serialize(writer, s); if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path); }
        /// <summary>
        /// Newest entries go to index 0, and the tail is trimmed to 250. For example, 251 entries
        /// gives RemoveRange(250, 1), which drops the oldest entry.
        /// </summary>
        public static void Log(DemoState s, string message) { s.Activity.Insert(0, new Entry { At = DateTime.Now, Message = message }); if (s.Activity.Count > 250) s.Activity.RemoveRange(250, s.Activity.Count - 250); }
        /// <summary>
        /// Throws instead of returning null, so callers can use the result directly.
        /// </summary>
        public static Person Person(DemoState s, int id) { return s.People.FirstOrDefault(x=>x.Id==id) ?? throw new InvalidOperationException("Persona de prueba no encontrada."); }

        /// <summary>
        /// Checks run in order: active person, known kind, start today or later, quantity 1–30. For
        /// vacations, pending requests count as already spent because the balance only drops on
        /// approval: a balance of 15 with 10 pending rejects a new 6. Overlap treats each request
        /// as the days [Start, Start+Quantity), ignoring rejected ones. A request starting on the
        /// 10th for 3 days covers the 10th to the 12th, so one starting on the 13th passes. The new
        /// id is the current maximum plus 1.
        /// </summary>
        public static Request CreateRequest(DemoState s, int personId, string kind, DateTime start, int quantity, string reason) { var p = Person(s,personId); if (p.Status != "Activo") throw new InvalidOperationException("La persona debe estar activa en la demo."); string[] allowed={"Vacaciones","Horas extra","Gestión general","Permiso"}; if(!allowed.Contains(kind)) throw new InvalidOperationException("Tipo de solicitud inválido."); if(start.Date<DateTime.Today || quantity<1 || quantity>30) throw new InvalidOperationException("Usá una fecha de hoy en adelante y una cantidad entre 1 y 30."); if(kind=="Vacaciones"){ int pending=s.Requests.Where(r=>r.PersonId==personId&&r.Kind==kind&&r.Status=="Pendiente").Sum(r=>r.Quantity); if(quantity+pending>p.VacationDays) throw new InvalidOperationException("El saldo no alcanza al considerar las solicitudes pendientes."); bool overlap=s.Requests.Any(r=>r.PersonId==personId&&r.Kind==kind&&r.Status!="Rechazada"&&start.Date<r.Start.Date.AddDays(r.Quantity)&&start.Date.AddDays(quantity)>r.Start.Date); if(overlap) throw new InvalidOperationException("Las fechas se cruzan con otra solicitud de vacaciones."); } var r=new Request{Id=s.Requests.Count==0?1:s.Requests.Max(x=>x.Id)+1,PersonId=personId,Kind=kind,Start=start.Date,Quantity=quantity,Reason=reason,Status="Pendiente",Decision=""}; s.Requests.Add(r); Log(s,"Solicitud #"+r.Id+" creada · "+p.Name+" · "+kind); return r; }
        /// <summary>
        /// An unknown id throws from First. A non-blank note is required and stored trimmed. A
        /// vacation's days are deducted only here, and the balance is checked again because other
        /// approvals may have lowered it since creation. Rejection is allowed for inactive people.
        /// </summary>
        public static void Decide(DemoState s, int id, bool approve, string note) { var r=s.Requests.First(x=>x.Id==id); var p=Person(s,r.PersonId); if(r.Status!="Pendiente") throw new InvalidOperationException("Esta solicitud ya fue resuelta."); if(string.IsNullOrWhiteSpace(note)) throw new InvalidOperationException("Agregá una nota para dejar registro de la decisión."); if(approve && p.Status!="Activo") throw new InvalidOperationException("No se puede aprobar para una persona inactiva."); if(approve && r.Kind=="Vacaciones"){ if(r.Quantity>p.VacationDays) throw new InvalidOperationException("Saldo insuficiente."); p.VacationDays-=r.Quantity; } r.Status=approve?"Aprobada":"Rechazada"; r.Decision=note.Trim(); Log(s,"Solicitud #"+r.Id+" "+r.Status.ToLower()+" · "+p.Name+" · "+note.Trim()); }

        /// <summary>
        /// The cap of 500 matches the limit in Validate, so the state can still be saved and
        /// loaded. The new person starts as "Ingreso" with an onboarding journey and becomes
        /// "Activo" only when FinishJourney closes it. The name pads the id to two digits, so 7
        /// becomes "07".
        /// </summary>
        public static Person AddSyntheticPerson(DemoState s) { if(s.People.Count>=500) throw new InvalidOperationException("Límite de la demo alcanzado. Podés restaurarla desde Acerca de."); int id=s.People.Max(x=>x.Id)+1; var p=new Person{Id=id,Name="Persona Demo "+id.ToString("00"),Team="Operaciones",Role="Analista de prueba",Status="Ingreso",VacationDays=15}; s.People.Add(p); s.Journeys.Add(NewJourney(s,p.Id,"Onboarding")); Log(s,"Ficha ficticia creada · "+p.Name); return p; }
        /// <summary>
        /// Builds four fixed steps, all undone; any kind other than "Onboarding" gets the exit
        /// steps. The id is the maximum over all journeys plus 1.
        /// </summary>
        private static Journey NewJourney(DemoState s,int personId,string kind){ string[] names = kind=="Onboarding" ? new[]{"Preparar bienvenida","Revisar documentos ficticios","Asignar equipo de prueba","Completar inducción"} : new[]{"Revisar pendientes","Registrar entrega de equipo","Simular cierre de accesos","Confirmar salida de prueba"}; return new Journey{Id=s.Journeys.Count==0?1:s.Journeys.Max(j=>j.Id)+1,PersonId=personId,Kind=kind,Steps=names.Select(n=>new Step{Name=n,Done=false}).ToList()}; }
        /// <summary>
        /// Allows only one open offboarding per person. The person stays "Activo" until
        /// FinishJourney closes the journey.
        /// </summary>
        public static void StartExit(DemoState s,int personId){ var p=Person(s,personId); if(p.Status!="Activo" || s.Journeys.Any(j=>j.PersonId==personId&&j.Kind=="Offboarding"&&!j.Complete)) throw new InvalidOperationException("Elegí una persona activa sin salida en curso."); s.Journeys.Add(NewJourney(s,personId,"Offboarding")); Log(s,"Salida de prueba iniciada · "+p.Name); }
        /// <summary>
        /// Index is zero-based. Steps can be ticked or reopened freely while the journey is open.
        /// </summary>
        public static void SetStep(DemoState s,int journeyId,int index,bool done){ var j=s.Journeys.First(x=>x.Id==journeyId); if(j.Complete) throw new InvalidOperationException("El proceso ya está cerrado."); if(index<0||index>=j.Steps.Count) throw new InvalidOperationException("Paso inválido."); j.Steps[index].Done=done; Log(s,(done?"Paso completado":"Paso reabierto")+" · "+j.Steps[index].Name+" · "+Person(s,j.PersonId).Name); }
        /// <summary>
        /// Closing requires every step to be done. Offboarding is also blocked by any pending
        /// request of any kind. The resulting "Archivado" status then bars new requests, approvals,
        /// enrolment and exits.
        /// </summary>
        public static void FinishJourney(DemoState s,int id){ var j=s.Journeys.First(x=>x.Id==id); if(j.Complete||!j.Steps.All(x=>x.Done)) throw new InvalidOperationException("Completá todos los pasos antes de cerrar."); if(j.Kind=="Offboarding"&&s.Requests.Any(r=>r.PersonId==j.PersonId&&r.Status=="Pendiente")) throw new InvalidOperationException("Resolvé las solicitudes pendientes antes de simular la salida."); var p=Person(s,j.PersonId); p.Status=j.Kind=="Onboarding"?"Activo":"Archivado"; j.Complete=true; Log(s,j.Kind+" cerrado · "+p.Name); }
        /// <summary>
        /// Rejects someone already enrolled, so this path never adds duplicates to Enrolled.
        /// </summary>
        public static void Enroll(DemoState s,int courseId,int personId){ var c=s.Courses.First(x=>x.Id==courseId); if(Person(s,personId).Status!="Activo"||c.Enrolled.Contains(personId)) throw new InvalidOperationException("Elegí una persona activa que no esté inscrita."); c.Enrolled.Add(personId); Log(s,"Inscripción ficticia · "+Person(s,personId).Name+" · "+c.Name); }
        /// <summary>
        /// Finished can only gain people who are already in Enrolled. There is no status check, so
        /// an archived person can still complete a course.
        /// </summary>
        public static void CompleteCourse(DemoState s,int courseId,int personId){ var c=s.Courses.First(x=>x.Id==courseId); if(!c.Enrolled.Contains(personId)||c.Finished.Contains(personId)) throw new InvalidOperationException("La inscripción no está pendiente."); c.Finished.Add(personId); Log(s,"Capacitación simulada · "+Person(s,personId).Name+" · "+c.Name); }
        /// <summary>
        /// Creates people with ids 1–12; those at indices 10 and 11 (ids 11 and 12) start as
        /// "Ingreso" with open onboarding journeys. The balance is 15 + i%6, so index 1 gets 16,
        /// minus the 2 days of approved request 104, leaving 14. Request dates are relative to
        /// today. Seeded request ids 101–104 make new requests start at 105, and journeys get ids
        /// 1, 2 and 3 in the order they are added.
        /// </summary>
        public static DemoState Seed() { var s=new DemoState{Version=1,People=new List<Person>(),Requests=new List<Request>(),Journeys=new List<Journey>(),Courses=new List<Course>(),Activity=new List<Entry>()}; string[]names={"Alma Solís","Bruno Vega","Clara Ríos","Darío Luna","Elena Prado","Felipe Mar","Gala Montes","Hugo Alba","Inés Coral","Julián Nube","Lara Cielo","Mateo Valle"}; string[]teams={"Producto","Operaciones","Personas","Tecnología"}; for(int i=0;i<names.Length;i++)s.People.Add(new Person{Id=i+1,Name=names[i],Team=teams[i%4],Role=new[]{"Analista","Especialista","Coordinación"}[i%3],Status=i>=10?"Ingreso":"Activo",VacationDays=15+i%6}); s.Requests.Add(new Request{Id=101,PersonId=1,Kind="Vacaciones",Start=DateTime.Today.AddDays(3),Quantity=3,Reason="Descanso programado · ejemplo ficticio",Status="Pendiente",Decision=""}); s.Requests.Add(new Request{Id=102,PersonId=4,Kind="Horas extra",Start=DateTime.Today.AddDays(1),Quantity=4,Reason="Cierre de proyecto ficticio",Status="Pendiente",Decision=""}); s.Requests.Add(new Request{Id=103,PersonId=6,Kind="Gestión general",Start=DateTime.Today,Quantity=1,Reason="Solicitud de constancia ficticia",Status="Pendiente",Decision=""}); s.Requests.Add(new Request{Id=104,PersonId=2,Kind="Vacaciones",Start=DateTime.Today.AddDays(1),Quantity=2,Reason="Ejemplo aprobado",Status="Aprobada",Decision="Ejemplo inicial"}); s.People[1].VacationDays-=2; s.Journeys.Add(NewJourney(s,11,"Onboarding")); s.Journeys[0].Steps[0].Done=true; s.Journeys[0].Steps[1].Done=true; s.Journeys.Add(NewJourney(s,12,"Onboarding")); s.Journeys[1].Steps[0].Done=true; s.Journeys.Add(NewJourney(s,8,"Offboarding")); s.Journeys[2].Steps[0].Done=true; s.Courses.Add(new Course{Id=1,Name="Cultura y colaboración",Topic="Inducción · contenido de muestra",Enrolled=new List<int>{1,2,3,4,5,6},Finished=new List<int>{2,3,5,6}}); s.Courses.Add(new Course{Id=2,Name="Seguridad de la información",Topic="Buenas prácticas · simulación",Enrolled=new List<int>{1,2,4,7,8},Finished=new List<int>{2,7}}); s.Courses.Add(new Course{Id=3,Name="Liderazgo cercano",Topic="Desarrollo · simulación",Enrolled=new List<int>{3,5,9},Finished=new List<int>{3}}); Log(s,"Demo inicializada · todos los datos son sintéticos"); return s; }
    }
}
