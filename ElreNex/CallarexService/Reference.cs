namespace ElreNex.CallarexService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ActivateProductDetails : ProductDetails {
        
        private string operaVersionField;
        
        private string userIdField;
        
        private string productVersionField;
        
        private decimal operaUsersField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string OperaVersion {
            get {
                return this.operaVersionField;
            }
            set {
                this.operaVersionField = value;
                this.RaisePropertyChanged("OperaVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string UserId {
            get {
                return this.userIdField;
            }
            set {
                this.userIdField = value;
                this.RaisePropertyChanged("UserId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ProductVersion {
            get {
                return this.productVersionField;
            }
            set {
                this.productVersionField = value;
                this.RaisePropertyChanged("ProductVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal OperaUsers {
            get {
                return this.operaUsersField;
            }
            set {
                this.operaUsersField = value;
                this.RaisePropertyChanged("OperaUsers");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PromotedProductsResponse : CallarexResponse {
        
        private CallarexProductDetails[] productsField;
        
        [System.Xml.Serialization.XmlElementAttribute("Products", Order=0)]
        public CallarexProductDetails[] Products {
            get {
                return this.productsField;
            }
            set {
                this.productsField = value;
                this.RaisePropertyChanged("Products");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class LatestNewsResponse : CallarexResponse {
        
        private string newsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string News {
            get {
                return this.newsField;
            }
            set {
                this.newsField = value;
                this.RaisePropertyChanged("News");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ActivationDetailsResponse : CallarexResponse {
        
        private string currentProductVersionField;
        
        private System.DateTime expiryDateField;
        
        private string productFeaturesField;
        
        private bool isSupportedField;
        
        private string lastOperaVersionField;
        
        private int licensedUsersField;
        
        private int maxEmployeesField;
        
        private string productCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string CurrentProductVersion {
            get {
                return this.currentProductVersionField;
            }
            set {
                this.currentProductVersionField = value;
                this.RaisePropertyChanged("CurrentProductVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime ExpiryDate {
            get {
                return this.expiryDateField;
            }
            set {
                this.expiryDateField = value;
                this.RaisePropertyChanged("ExpiryDate");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ProductFeatures {
            get {
                return this.productFeaturesField;
            }
            set {
                this.productFeaturesField = value;
                this.RaisePropertyChanged("ProductFeatures");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool IsSupported {
            get {
                return this.isSupportedField;
            }
            set {
                this.isSupportedField = value;
                this.RaisePropertyChanged("IsSupported");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string LastOperaVersion {
            get {
                return this.lastOperaVersionField;
            }
            set {
                this.lastOperaVersionField = value;
                this.RaisePropertyChanged("LastOperaVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int LicensedUsers {
            get {
                return this.licensedUsersField;
            }
            set {
                this.licensedUsersField = value;
                this.RaisePropertyChanged("LicensedUsers");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int MaxEmployees {
            get {
                return this.maxEmployeesField;
            }
            set {
                this.maxEmployeesField = value;
                this.RaisePropertyChanged("MaxEmployees");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string ProductCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
                this.RaisePropertyChanged("ProductCode");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CheckLicensedEmployeesResponse : CallarexResponse {
        
        private bool maxEmployeesMatchField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool maxEmployeesMatch {
            get {
                return this.maxEmployeesMatchField;
            }
            set {
                this.maxEmployeesMatchField = value;
                this.RaisePropertyChanged("maxEmployeesMatch");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class GetFeaturesResponse : CallarexResponse {
        
        private string featuresField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string features {
            get {
                return this.featuresField;
            }
            set {
                this.featuresField = value;
                this.RaisePropertyChanged("features");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CheckLicensedUsersResponse : CallarexResponse {
        
        private bool usersMatchField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool usersMatch {
            get {
                return this.usersMatchField;
            }
            set {
                this.usersMatchField = value;
                this.RaisePropertyChanged("usersMatch");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class IsProductSupportedResponse : CallarexResponse {
        
        private string productCodeField;
        
        private bool isSupportedField;
        
        private string operaVersionField;
        
        private System.DateTime expiryDateField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string productCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
                this.RaisePropertyChanged("productCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool isSupported {
            get {
                return this.isSupportedField;
            }
            set {
                this.isSupportedField = value;
                this.RaisePropertyChanged("isSupported");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string operaVersion {
            get {
                return this.operaVersionField;
            }
            set {
                this.operaVersionField = value;
                this.RaisePropertyChanged("operaVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime expiryDate {
            get {
                return this.expiryDateField;
            }
            set {
                this.expiryDateField = value;
                this.RaisePropertyChanged("expiryDate");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ProductVersionResponse : CallarexResponse {
        
        private string productCodeField;
        
        private string currentVersionField;
        
        private string webFolderField;
        
        private string zipFilenameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string productCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
                this.RaisePropertyChanged("productCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string currentVersion {
            get {
                return this.currentVersionField;
            }
            set {
                this.currentVersionField = value;
                this.RaisePropertyChanged("currentVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string webFolder {
            get {
                return this.webFolderField;
            }
            set {
                this.webFolderField = value;
                this.RaisePropertyChanged("webFolder");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string zipFilename {
            get {
                return this.zipFilenameField;
            }
            set {
                this.zipFilenameField = value;
                this.RaisePropertyChanged("zipFilename");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum status {
        
        fail,
        
        success,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ProductDetails : object, System.ComponentModel.INotifyPropertyChanged {
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CallarexResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private status statusField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public status status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("status");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ProductVersion : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string companyField;
        
        private string productCodeField;
        
        private string licenceField;
        
        private string dealerIdField;
        
        private string platformField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
                this.RaisePropertyChanged("company");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string productCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
                this.RaisePropertyChanged("productCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string licence {
            get {
                return this.licenceField;
            }
            set {
                this.licenceField = value;
                this.RaisePropertyChanged("licence");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string DealerId {
            get {
                return this.dealerIdField;
            }
            set {
                this.dealerIdField = value;
                this.RaisePropertyChanged("DealerId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string platform {
            get {
                return this.platformField;
            }
            set {
                this.platformField = value;
                this.RaisePropertyChanged("platform");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class LicenceDetails {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CallarexProductDetails {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CallarexService.ICallarexService")]
    public interface ICallarexService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/ProductVersion", ReplyAction="http://tempuri.org/ICallarexService/ProductVersionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ProductVersionResponse ProductVersion([System.ServiceModel.MessageParameterAttribute(Name="productVersion")] ProductVersion productVersion1);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/ProductVersion", ReplyAction="http://tempuri.org/ICallarexService/ProductVersionResponse")]
        System.Threading.Tasks.Task<ProductVersionResponse> ProductVersionAsync(ProductVersion productVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/IsProductSupported", ReplyAction="http://tempuri.org/ICallarexService/IsProductSupportedResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        IsProductSupportedResponse IsProductSupported(ProductVersion productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/IsProductSupported", ReplyAction="http://tempuri.org/ICallarexService/IsProductSupportedResponse")]
        System.Threading.Tasks.Task<IsProductSupportedResponse> IsProductSupportedAsync(ProductVersion productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/CheckLicensedUsers", ReplyAction="http://tempuri.org/ICallarexService/CheckLicensedUsersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CheckLicensedUsersResponse CheckLicensedUsers(LicenceDetails licenceDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/CheckLicensedUsers", ReplyAction="http://tempuri.org/ICallarexService/CheckLicensedUsersResponse")]
        System.Threading.Tasks.Task<CheckLicensedUsersResponse> CheckLicensedUsersAsync(LicenceDetails licenceDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetFeatures", ReplyAction="http://tempuri.org/ICallarexService/GetFeaturesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFeaturesResponse GetFeatures(ProductDetails productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetFeatures", ReplyAction="http://tempuri.org/ICallarexService/GetFeaturesResponse")]
        System.Threading.Tasks.Task<GetFeaturesResponse> GetFeaturesAsync(ProductDetails productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/CheckLicensedEmployees", ReplyAction="http://tempuri.org/ICallarexService/CheckLicensedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CheckLicensedEmployeesResponse CheckLicensedEmployees(LicenceDetails licenceDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/CheckLicensedEmployees", ReplyAction="http://tempuri.org/ICallarexService/CheckLicensedEmployeesResponse")]
        System.Threading.Tasks.Task<CheckLicensedEmployeesResponse> CheckLicensedEmployeesAsync(LicenceDetails licenceDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetActivationDetails", ReplyAction="http://tempuri.org/ICallarexService/GetActivationDetailsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ActivationDetailsResponse GetActivationDetails(ProductDetails productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetActivationDetails", ReplyAction="http://tempuri.org/ICallarexService/GetActivationDetailsResponse")]
        System.Threading.Tasks.Task<ActivationDetailsResponse> GetActivationDetailsAsync(ProductDetails productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetLatestNews", ReplyAction="http://tempuri.org/ICallarexService/GetLatestNewsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LatestNewsResponse GetLatestNews(string operaLicence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetLatestNews", ReplyAction="http://tempuri.org/ICallarexService/GetLatestNewsResponse")]
        System.Threading.Tasks.Task<LatestNewsResponse> GetLatestNewsAsync(string operaLicence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetPromotedProducts", ReplyAction="http://tempuri.org/ICallarexService/GetPromotedProductsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        PromotedProductsResponse GetPromotedProducts(string operaLicence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/GetPromotedProducts", ReplyAction="http://tempuri.org/ICallarexService/GetPromotedProductsResponse")]
        System.Threading.Tasks.Task<PromotedProductsResponse> GetPromotedProductsAsync(string operaLicence);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/LogActivateProduct", ReplyAction="http://tempuri.org/ICallarexService/LogActivateProductResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CallarexResponse LogActivateProduct(ActivateProductDetails productDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICallarexService/LogActivateProduct", ReplyAction="http://tempuri.org/ICallarexService/LogActivateProductResponse")]
        System.Threading.Tasks.Task<CallarexResponse> LogActivateProductAsync(ActivateProductDetails productDetails);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CallarexServiceClient : System.ServiceModel.ClientBase<ICallarexService>, ICallarexService {
        
        public CallarexServiceClient() {
        }
        
        public CallarexServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public ProductVersionResponse ProductVersion(ProductVersion productVersion1) {
            return base.Channel.ProductVersion(productVersion1);
        }
        
        public System.Threading.Tasks.Task<ProductVersionResponse> ProductVersionAsync(ProductVersion productVersion) {
            return base.Channel.ProductVersionAsync(productVersion);
        }
        
        public IsProductSupportedResponse IsProductSupported(ProductVersion productDetails) {
            return base.Channel.IsProductSupported(productDetails);
        }
        
        public System.Threading.Tasks.Task<IsProductSupportedResponse> IsProductSupportedAsync(ProductVersion productDetails) {
            return base.Channel.IsProductSupportedAsync(productDetails);
        }
        
        public CheckLicensedUsersResponse CheckLicensedUsers(LicenceDetails licenceDetails) {
            return base.Channel.CheckLicensedUsers(licenceDetails);
        }
        
        public System.Threading.Tasks.Task<CheckLicensedUsersResponse> CheckLicensedUsersAsync(LicenceDetails licenceDetails) {
            return base.Channel.CheckLicensedUsersAsync(licenceDetails);
        }
        
        public GetFeaturesResponse GetFeatures(ProductDetails productDetails) {
            return base.Channel.GetFeatures(productDetails);
        }
        
        public System.Threading.Tasks.Task<GetFeaturesResponse> GetFeaturesAsync(ProductDetails productDetails) {
            return base.Channel.GetFeaturesAsync(productDetails);
        }
        
        public CheckLicensedEmployeesResponse CheckLicensedEmployees(LicenceDetails licenceDetails) {
            return base.Channel.CheckLicensedEmployees(licenceDetails);
        }
        
        public System.Threading.Tasks.Task<CheckLicensedEmployeesResponse> CheckLicensedEmployeesAsync(LicenceDetails licenceDetails) {
            return base.Channel.CheckLicensedEmployeesAsync(licenceDetails);
        }
        
        public ActivationDetailsResponse GetActivationDetails(ProductDetails productDetails) {
            return base.Channel.GetActivationDetails(productDetails);
        }
        
        public System.Threading.Tasks.Task<ActivationDetailsResponse> GetActivationDetailsAsync(ProductDetails productDetails) {
            return base.Channel.GetActivationDetailsAsync(productDetails);
        }
        
        public LatestNewsResponse GetLatestNews(string operaLicence) {
            return base.Channel.GetLatestNews(operaLicence);
        }
        
        public System.Threading.Tasks.Task<LatestNewsResponse> GetLatestNewsAsync(string operaLicence) {
            return base.Channel.GetLatestNewsAsync(operaLicence);
        }
        
        public PromotedProductsResponse GetPromotedProducts(string operaLicence) {
            return base.Channel.GetPromotedProducts(operaLicence);
        }
        
        public System.Threading.Tasks.Task<PromotedProductsResponse> GetPromotedProductsAsync(string operaLicence) {
            return base.Channel.GetPromotedProductsAsync(operaLicence);
        }
        
        public CallarexResponse LogActivateProduct(ActivateProductDetails productDetails) {
            return base.Channel.LogActivateProduct(productDetails);
        }
        
        public System.Threading.Tasks.Task<CallarexResponse> LogActivateProductAsync(ActivateProductDetails productDetails) {
            return base.Channel.LogActivateProductAsync(productDetails);
        }
    }
}
