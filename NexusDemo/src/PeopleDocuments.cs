/*
 * Drafts a Spanish-language sample certificate of employment and salary, and wraps it in a
 * printable HTML page. ParseSalary turns typed input into a positive amount. Create checks the
 * person, salary, currency and pay period, then calls Tenure to express the time from start date
 * to issue date in years, months and days. It builds the certificate text, which Html escapes and
 * places inside a styled page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace NexusDemo
{
    public static class PeopleDocuments
    {
        public static decimal ParseSalary(string input)
        {
            var text = (input ?? "").Trim();
            // Accepts 1 to 12 digits and an optional comma or dot with one or two decimals, so
            // "1500,5" passes while "1.234,56", signs and spaces inside the number are rejected.
            if (!Regex.IsMatch(text, @"^\d{1,12}([,.]\d{1,2})?$"))
                throw new InvalidOperationException("Ingresa el salario sin separadores de miles y con máximo dos decimales.");
            decimal amount;
            // The comma becomes a dot so both decimal marks parse under the invariant culture,
            // e.g. "1500,5" gives 1500.5. "0" passes the pattern but is rejected here.
            if (!decimal.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                throw new InvalidOperationException("El salario debe ser mayor que cero.");
            return amount;
        }
        public static string Tenure(DateTime start, DateTime end)
        {
            // Time of day is dropped so only whole calendar days are counted.
            start = start.Date; end = end.Date;
            if (start > end) throw new InvalidOperationException("La fecha de ingreso no puede ser posterior a la emisión.");
            // Counts whole months from the year and month fields alone, then steps back one if
            // adding them overshoots the end. Example: 15 Mar 2023 to 10 May 2024 gives 14. Since
            // 15 May 2024 is after 10 May, this becomes 13, the anchor is 15 Apr 2024 and days is
            // 25, giving "1 año, 1 mes y 25 días".
            var months = (end.Year - start.Year) * 12 + end.Month - start.Month;
            if (start.AddMonths(months) > end) months--;
            var anchor = start.AddMonths(months);
            int days = (end - anchor).Days, years = months / 12; months %= 12;
            return years + (years == 1 ? " año" : " años") + ", " + months + (months == 1 ? " mes" : " meses") + " y " + days + (days == 1 ? " día" : " días");
        }
        public static string Create(Person person, DateTime start, DateTime issue, decimal salary, string currency, string period)
        {
            // Only a person whose Status is exactly "Activo" can receive a certificate.
            if (person == null || person.Status != "Activo") throw new InvalidOperationException("Selecciona una persona activa de la demostración.");
            if (salary <= 0) throw new InvalidOperationException("Ingresa un salario positivo.");
            if (!new[] { "CRC", "COP", "USD", "EUR" }.Contains(currency)) throw new InvalidOperationException("Selecciona la moneda.");
            if (!new[] { "Mensual", "Quincenal", "Semanal", "Anual" }.Contains(period)) throw new InvalidOperationException("Selecciona la periodicidad del salario.");
            var tenure = Tenure(start, issue);
            // Spanish (Spain) formatting gives the month name in the issue date and the grouping
            // and decimal marks of the salary.
            var culture = CultureInfo.GetCultureInfo("es-ES");
            return "CONSTANCIA DE TRABAJO Y SALARIO\r\nBORRADOR DE DEMOSTRACIÓN · SIN VALIDEZ OFICIAL\r\n\r\nAurora Labs (empresa ficticia)\r\nFecha de emisión: " + issue.ToString("dd 'de' MMMM 'de' yyyy", culture) +
                "\r\n\r\nPara demostrar el flujo de Nexus, se hace constar que " + person.Name + " (DEMO-" + person.Id.ToString("000") + ") figura como " + person.Role + " en el equipo de " + person.Team + ".\r\n\r\nFecha de ingreso informada: " + start.ToString("dd/MM/yyyy") +
                ".\r\nAntigüedad calendario a la emisión: " + tenure + ".\r\nSalario bruto informado: " + currency + " " + salary.ToString("N2", culture) + ".\r\nPeriodicidad: " + period.ToLowerInvariant() + ".\r\n\r\nEl salario y la fecha de ingreso fueron introducidos para este borrador; no provienen de un expediente validado. No se calculan prestaciones, deducciones ni beneficios legales.\r\n\r\nDocumento ficticio, sin firma. No acredita una relación laboral ni una remuneración real. No se envía a ninguna persona o institución.";
        }
        public static string Html(string text)
        {
            // SecurityElement.Escape turns markup characters in the text into entities, so names
            // and values appear as plain text. The pre-wrap style keeps the text's CRLF line
            // breaks, and the print rules drop the background and tighten margins.
            return "<!doctype html><html lang=\"es\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>Constancia de demostración · Nexus</title><style>" +
                "body{margin:0;background:#f4f6f8;color:#23372f;font:16px/1.65 Georgia,serif}main{max-width:760px;margin:40px auto;padding:48px;background:white;border-top:6px solid #315f4e}header{font:600 13px Arial,sans-serif;letter-spacing:2px;color:#315f4e;margin-bottom:28px}article{white-space:pre-wrap}footer{font:11px Arial,sans-serif;color:#65746c;margin-top:30px}@media print{body{background:white}main{margin:0;padding:20px;border-top-width:4px}@page{margin:20mm}}" +
                "</style></head><body><main><header>NEXUS · DOCUMENTO DE DEMOSTRACIÓN</header><article>" + SecurityElement.Escape(text) + "</article><footer>Generado localmente. Requiere datos y formato aprobados antes de cualquier uso real.</footer></main></body></html>";
        }
    }
}
