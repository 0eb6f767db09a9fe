namespace TT.ServiceReference1 {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ServiceModel.Channels;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoteFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RemoteFileInfo {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string ComponentName;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string VersionNo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream FileByteStream;
        
        public RemoteFileInfo() {
        }
        
        public RemoteFileInfo(string ComponentName, long Length, string VersionNo, System.IO.Stream FileByteStream) {
            this.ComponentName = ComponentName;
            this.Length = Length;
            this.VersionNo = VersionNo;
            this.FileByteStream = FileByteStream;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UploadFileResponse {
        
        public UploadFileResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadRequest", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string ComponentName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string VersionNo;
        
        public DownloadRequest() {
        }
        
        public DownloadRequest(string ComponentName, string VersionNo) {
            this.ComponentName = ComponentName;
            this.VersionNo = VersionNo;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IAutoUpdate")]
    public interface IAutoUpdate {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoUpdate/GetServiceStatus", ReplyAction="http://tempuri.org/IAutoUpdate/GetServiceStatusResponse")]
        bool GetServiceStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoUpdate/CheckForUpdates", ReplyAction="http://tempuri.org/IAutoUpdate/CheckForUpdatesResponse")]
        TrainerComponent[] CheckForUpdates();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoUpdate/UploadFile", ReplyAction="http://tempuri.org/IAutoUpdate/UploadFileResponse")]
        TT.ServiceReference1.UploadFileResponse UploadFile(TT.ServiceReference1.RemoteFileInfo request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAutoUpdate/DownloadFile", ReplyAction="http://tempuri.org/IAutoUpdate/DownloadFileResponse")]
        TT.ServiceReference1.RemoteFileInfo DownloadFile(TT.ServiceReference1.DownloadRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class AutoUpdateClient : System.ServiceModel.ClientBase<TT.ServiceReference1.IAutoUpdate>, TT.ServiceReference1.IAutoUpdate {
        
        public AutoUpdateClient() {
        }
        
        public AutoUpdateClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AutoUpdateClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AutoUpdateClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AutoUpdateClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool GetServiceStatus() {
            return base.Channel.GetServiceStatus();
        }
        
        public TrainerComponent[] CheckForUpdates() {
            return base.Channel.CheckForUpdates();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TT.ServiceReference1.UploadFileResponse TT.ServiceReference1.IAutoUpdate.UploadFile(TT.ServiceReference1.RemoteFileInfo request) {
            return base.Channel.UploadFile(request);
        }
        
        public void UploadFile(string ComponentName, long Length, string VersionNo, System.IO.Stream FileByteStream) {
            TT.ServiceReference1.RemoteFileInfo inValue = new TT.ServiceReference1.RemoteFileInfo();
            inValue.ComponentName = ComponentName;
            inValue.Length = Length;
            inValue.VersionNo = VersionNo;
            inValue.FileByteStream = FileByteStream;
            ((TT.ServiceReference1.IAutoUpdate)(this)).UploadFile(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TT.ServiceReference1.RemoteFileInfo TT.ServiceReference1.IAutoUpdate.DownloadFile(TT.ServiceReference1.DownloadRequest request) {
            return base.Channel.DownloadFile(request);
        }
        
        public long DownloadFile(ref string ComponentName, ref string VersionNo, out System.IO.Stream FileByteStream) {
            TT.ServiceReference1.DownloadRequest inValue = new TT.ServiceReference1.DownloadRequest();
            inValue.ComponentName = ComponentName;
            inValue.VersionNo = VersionNo;
            TT.ServiceReference1.RemoteFileInfo retVal = ((TT.ServiceReference1.IAutoUpdate)(this)).DownloadFile(inValue);
            ComponentName = retVal.ComponentName;
            VersionNo = retVal.VersionNo;
            FileByteStream = retVal.FileByteStream;
            return retVal.Length;
        }
    }
}
