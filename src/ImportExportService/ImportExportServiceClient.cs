#pragma warning disable 1591

namespace TelbeTia.ImportExportService {
    using System.Diagnostics;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class ImportExportServiceClient : System.ServiceModel.ClientBase<IImportExportService>, IImportExportService {
        
        public ImportExportServiceClient() {
        }
        
        public ImportExportServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ImportExportServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImportExportServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ImportExportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetPasswordKey(string companyLoginId, string username) {
            return base.Channel.GetPasswordKey(companyLoginId, username);
        }
        
        public bool CheckPassword(string companyLoginId, string username, string hashedPassword) {
            return base.Channel.CheckPassword(companyLoginId, username, hashedPassword);
        }
        
        public int ValidateLogin(string companyLoginId, string username, string hashedPassword, decimal versionNo) {
            return base.Channel.ValidateLogin(companyLoginId, username, hashedPassword, versionNo);
        }
        
        public System.Collections.Generic.List<GLDetail> GetUnExportGLDetailByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportGLDetailByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<Uncleared> GetUnExportUnclearedByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportUnclearedByCompanyID(companyLoginId);
        }
        
        public void InsertExportLog(System.Collections.Generic.List<System.Guid> exportLogs, string companyLoginID, string userName) {
            base.Channel.InsertExportLog(exportLogs, companyLoginID, userName);
        }
        
        public void UpdateExportLog(System.Collections.Generic.List<System.Guid> exportLogs, string companyLoginID, string userName) {
            base.Channel.UpdateExportLog(exportLogs, companyLoginID, userName);
        }
        
        public System.Collections.Generic.List<InvoicePayment> GetUnExportInvoicePaymentByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportInvoicePaymentByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<InvoiceItem> GetUnExportInvoiceItemByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportInvoiceItemByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<Invoice> GetUnExportInvoiceByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportInvoiceByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<CreditorInvoice> GetUnExportCreditorInvoiceByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportCreditorInvoiceByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<CreditorInvoiceItem> GetUnExportCreditorInvoiceItemByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportCreditorInvoiceItemByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<CreditorPayment> GetUnExportCreditorPaymentByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportCreditorPaymentByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<CreditReturn> GetUnExportCreditReturnByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportCreditReturnByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<Vendor> GetUnExportVendorByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportVendorByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<Customer> GetUnExportCustomerByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportCustomerByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<Insurer> GetUnExportInsurerByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportInsurerByCompanyID(companyLoginId);
        }
        
        public System.Collections.Generic.List<GLAccount> GetUnExportGLAccountByCompanyID(string companyLoginId) {
            return base.Channel.GetUnExportGLAccountByCompanyID(companyLoginId);
        }
    }
}

#pragma warning restore 1591
