// Stand-in for the import/export web service (not the real service), for running TelbeTia's
// client on this machine. This file is the stand-in's data: the XML file named on the command line,
// read with XmlSerializer. Elements may come in any order; a missing element leaves its property at
// its default (null for the nullable ones).
//
//   <ImportExportServiceData>
//     <Company LoginId="ACME" LowestVersion="1.0">
//       <User Name="anna" PasswordKey="salt" LoginHash="lower-case hex SHA-1 of UTF-8 (password + key)" />
//       <GLDetail><GLDetailID>...</GLDetailID><Account>100</Account>...</GLDetail>
//       <Vendor>...</Vendor>  (any number of GLDetail, Uncleared, InvoicePayment, InvoiceItem, Invoice,
//                              CreditorInvoice, CreditorInvoiceItem, CreditorPayment, CreditReturn,
//                              Vendor, Customer, Insurer, GLAccount; child elements named as the
//                              contract class's properties)
//     </Company>
//   </ImportExportServiceData>

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TelbeTia.ImportExportService;

namespace ImportExportServiceStandIn
{
    [XmlRoot("ImportExportServiceData")]
    public class StandInData
    {
        [XmlElement("Company")]
        public List<Company> Companies { get; set; } = new List<Company>();

        public static StandInData Load(string path)
        {
            using (var stream = File.OpenRead(path))
                return (StandInData)new XmlSerializer(typeof(StandInData)).Deserialize(stream);
        }
    }

    public class Company
    {
        [XmlAttribute] public string LoginId { get; set; }
        /// <summary>The lowest program version (major.minor) the company accepts.</summary>
        [XmlAttribute] public decimal LowestVersion { get; set; }

        [XmlElement("User")] public List<User> Users { get; set; } = new List<User>();

        [XmlElement("GLDetail")] public List<GLDetail> GLDetails { get; set; } = new List<GLDetail>();
        [XmlElement("Uncleared")] public List<Uncleared> Uncleareds { get; set; } = new List<Uncleared>();
        [XmlElement("InvoicePayment")] public List<InvoicePayment> InvoicePayments { get; set; } = new List<InvoicePayment>();
        [XmlElement("InvoiceItem")] public List<InvoiceItem> InvoiceItems { get; set; } = new List<InvoiceItem>();
        [XmlElement("Invoice")] public List<Invoice> Invoices { get; set; } = new List<Invoice>();
        [XmlElement("CreditorInvoice")] public List<CreditorInvoice> CreditorInvoices { get; set; } = new List<CreditorInvoice>();
        [XmlElement("CreditorInvoiceItem")] public List<CreditorInvoiceItem> CreditorInvoiceItems { get; set; } = new List<CreditorInvoiceItem>();
        [XmlElement("CreditorPayment")] public List<CreditorPayment> CreditorPayments { get; set; } = new List<CreditorPayment>();
        [XmlElement("CreditReturn")] public List<CreditReturn> CreditReturns { get; set; } = new List<CreditReturn>();
        [XmlElement("Vendor")] public List<Vendor> Vendors { get; set; } = new List<Vendor>();
        [XmlElement("Customer")] public List<Customer> Customers { get; set; } = new List<Customer>();
        [XmlElement("Insurer")] public List<Insurer> Insurers { get; set; } = new List<Insurer>();
        [XmlElement("GLAccount")] public List<GLAccount> GLAccounts { get; set; } = new List<GLAccount>();

        /// <summary>IDs reported with InsertExportLog/UpdateExportLog (kept in memory only), with the user who sent them.</summary>
        [XmlIgnore] public Dictionary<Guid, string> ExportLog { get; } = new Dictionary<Guid, string>();
    }

    public class User
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string PasswordKey { get; set; }
        /// <summary>As the client sends it: new SimpleCryptography().GetSwcSha1(password + PasswordKey).</summary>
        [XmlAttribute] public string LoginHash { get; set; }
    }
}
