#pragma warning disable 1591
// Rest of the generated ImportExportService reference: the service contract and its data contracts.

namespace TelbeTia.ImportExportService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ImportExportService.IImportExportService")]
    public interface IImportExportService {
        
        [System.ServiceModel.OperationContractAttribute()]
        string GetPasswordKey(string companyLoginId, string username);
        
        [System.ServiceModel.OperationContractAttribute()]
        bool CheckPassword(string companyLoginId, string username, string hashedPassword);
        
        [System.ServiceModel.OperationContractAttribute()]
        int ValidateLogin(string companyLoginId, string username, string hashedPassword, decimal versionNo);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<GLDetail> GetUnExportGLDetailByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<Uncleared> GetUnExportUnclearedByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        void InsertExportLog(System.Collections.Generic.List<System.Guid> exportLogs, string companyLoginID, string userName);
        
        [System.ServiceModel.OperationContractAttribute()]
        void UpdateExportLog(System.Collections.Generic.List<System.Guid> exportLogs, string companyLoginID, string userName);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<InvoicePayment> GetUnExportInvoicePaymentByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<InvoiceItem> GetUnExportInvoiceItemByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<Invoice> GetUnExportInvoiceByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<CreditorInvoice> GetUnExportCreditorInvoiceByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<CreditorInvoiceItem> GetUnExportCreditorInvoiceItemByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<CreditorPayment> GetUnExportCreditorPaymentByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<CreditReturn> GetUnExportCreditReturnByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<Vendor> GetUnExportVendorByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<Customer> GetUnExportCustomerByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<Insurer> GetUnExportInsurerByCompanyID(string companyLoginId);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Collections.Generic.List<GLAccount> GetUnExportGLAccountByCompanyID(string companyLoginId);
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class GLDetail {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid GLDetailID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string TransactionType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime TransactionDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Status { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Account { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal Debit { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal Credit { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Remarks { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string TransactionKey { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int TransactionCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class Uncleared {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid UnclearedID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime TransactionDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Account { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal Debit { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal Credit { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Remarks { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Cheque { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Cleared { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Banked { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string TransactionKey { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? TransactionCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class InvoicePayment {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid InvoicePaymentID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? AmountPaid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? PayDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ChequeNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? InsurerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? CustomerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string CustomerName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string BankAccount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? Factoring { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? AdjustmentInvoiceID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? GSTPaid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTFree { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class InvoiceItem {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid InvoiceItemID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceItemDesc { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceGLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalExGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalIncGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? Quantity { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class Invoice {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid InvoiceID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime InvoiceDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalExGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalIncGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? LabourTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? PaintTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? PartsTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? MiscTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? ExtraCharge { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Reference { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceGLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? InvoiceType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? GSTPaidDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? ApplyTo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceRemark { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? QuoteID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ExternalAccount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? Exported { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? Changed { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? RRTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? RepairTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? SubletTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? FGTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? CrushTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? MechTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? CDTotal { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Customer { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Insurer { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Suffix { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string LG_InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? LG_CustomerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? LG_InsurerID { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class CreditorInvoice {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid CreditorInvoiceID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? VendorID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime InvoiceDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? PurchaseOrderID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string GLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? GSTPaid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ABN { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? Capital { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? BAS { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? Due { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTFree { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? Amount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? Factored { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Remarks { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string PartsCheckInvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string VendorName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int LG_Creditor_ID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int LG_Vendor_ID { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class CreditorInvoiceItem {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid CreditorInvoiceItemID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ItemDesc { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ItemGLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTFree { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? AmountExGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? AmountIncGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string VendorName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class CreditorPayment {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid CreditorPaymentID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InvoiceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? CreditorInvoiceID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? Paid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? PayDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Cheque { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string BankAccount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ReferenceNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? VendorID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TaxWh { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? Factoring { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? GSTPaid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTFree { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? WHPaid { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class CreditReturn {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid CreditReturnID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string CreditNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? CreditDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? CreditorInvoiceID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.DateTime? RecDate { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? PurchaseOrderItemID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? Return { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Account { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? TotalAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? GSTAmount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? Amount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Script { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string PartNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid? VendorID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? QtyCredited { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string PartsCheckCreditNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string VendorName { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class Vendor {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid VendorID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Name { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string AccountNo { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? Discount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string VendorGLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ABN { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Street { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Suburb { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Phone { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Email { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int LG_VendorID { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class Customer {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid CustomerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string FullName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Account { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ABN { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Street { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Suburb { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Phone { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Email { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int LG_CustomerID { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class Insurer {
        [System.Runtime.Serialization.DataMemberAttribute] public System.Guid InsurerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Name { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string RepairerID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? NewMarkup { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string InsurerGLCode { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string ABN { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? Arnie { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool PNET { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? ExcessGST { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string LabourType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? PanelCons { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? PanelConsMin { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? PaintCons { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string VeroBrand { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int? PDRType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool? AutoPaintLoading { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string QuotingMethod { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? UsedMarkup { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? RecoreMarkup { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public decimal? AfterMarketMarkup { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public bool Deleted { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Street { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Suburb { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Phone { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string Email { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public int LG_InsurerID { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute]
    public class GLAccount {
        [System.Runtime.Serialization.DataMemberAttribute] public string NewAccount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string NewName { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string OldAccount { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute] public string OldName { get; set; }
    }
}

#pragma warning restore 1591
