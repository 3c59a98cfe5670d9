namespace SmartUpdate
{
	using System;
	using System.Diagnostics;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using System.Web.Services;
	using System.Runtime.CompilerServices;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SmartUpdateServiceSoap", Namespace="http://updates.example/webservices/")]
    internal partial class SmartUpdateClient : System.Web.Services.Protocols.SoapHttpClientProtocol, ZENSANIA.Distributed.IUpdateService {
        private bool useDefaultCredentialsSetExplicitly;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SmartUpdateClient()
		{
			Bootstrap.AppBootstrap.E7wNmHdzgpnlq();
			rowngOfS9TGK6mfvKP(this);
			if (IsLocalFileSystemWebService(GetServiceUrl()))
			{
				SetUseDefaultCredentials(true);
				useDefaultCredentialsSetExplicitly = false;
			}
			else
			{
				useDefaultCredentialsSetExplicitly = true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
         [System.Runtime.CompilerServices.SpecialName()]
        public string GetServiceUrl() {
            return GetUrl(this);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
         [System.Runtime.CompilerServices.SpecialName()]
         public void SetServiceUrl(string url)
         {
			 if (IsLocalFileSystemWebService(GetUrl(this))
				 && !useDefaultCredentialsSetExplicitly
				 && !IsLocalFileSystemWebService(url))
			 {
				 this.UseDefaultCredentials = false;
			 }
			 this.Url = url;
         }
		
		[MethodImpl(MethodImplOptions.NoInlining)]
         [System.Runtime.CompilerServices.SpecialName()]
         public bool IsUsingDefaultCredentials()
         {
			 return this.UseDefaultCredentials;
         }

		[MethodImpl(MethodImplOptions.NoInlining)]
         [System.Runtime.CompilerServices.SpecialName()]
         public void SetUseDefaultCredentials(bool value)
         {
			 this.UseDefaultCredentials = value;
			 useDefaultCredentialsSetExplicitly = true;
         }

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/webservices/GetSmartUpdateTime", RequestNamespace="http://updates.example/webservices/", ResponseNamespace="http://updates.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.DateTime GetSmartUpdateTime()
		{
			object[] results = this.Invoke(ResourceManager.StringTable.rPJwvgtCqq(204), new object[0]);
			return ((System.DateTime)(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/webservices/GetSmartFileCount", RequestNamespace="http://updates.example/webservices/", ResponseNamespace="http://updates.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetSmartFileCount(System.DateTime lastTime)
		{
			object[] results = this.Invoke(ResourceManager.StringTable.rPJwvgtCqq(244), new object[] { lastTime });
			return ((int)(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/webservices/GetSmartUpdateConfig", RequestNamespace="http://updates.example/webservices/", ResponseNamespace="http://updates.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetSmartUpdateConfig()
		{
			object[] results = this.Invoke(ResourceManager.StringTable.rPJwvgtCqq(282), new object[0]);
			return ((string)(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updates.example/webservices/DownloadSmartFile", RequestNamespace="http://updates.example/webservices/", ResponseNamespace="http://updates.example/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] DownloadSmartFile(string smartFileName)
		{
			object[] results = this.Invoke(ResourceManager.StringTable.rPJwvgtCqq(326), new object[] { smartFileName });
			return ((byte[])(results[0]));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsLocalFileSystemWebService(string url)
		{
			if (url == null || url == string.Empty)
			{
				return false;
			}
			System.Uri uri = new System.Uri(url);
			if (GetPort(uri) < 1024)
			{
				return false;
			}
			if (string.Compare(GetHost(uri), ResourceManager.StringTable.rPJwvgtCqq(364), System.StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}
			return true;
		}

		internal static string GetUrl(System.Web.Services.Protocols.WebClientProtocol client)
		{
			return client.Url;
		}

		internal static int GetPort(System.Uri uri)
		{
			return uri.Port;
		}

		internal static string GetHost(System.Uri uri)
		{
			return uri.Host;
		}
    }
}
