#pragma warning disable 1591

namespace PelroLor.Downloader.App.PelroLor_Downloader_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            XamlUserType userType = null;
            XamlMember returnValue = null;

            switch (longMemberName)
            {
                case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                    returnValue = new XamlMember(this, "UseCompactResources", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_0_XamlControlsResources_UseCompactResources);
                    returnValue.Setter = new Setter(set_0_XamlControlsResources_UseCompactResources);
                    break;

                case "PelroLor.Downloader.App.AppWindow.IsActive":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.AppWindow");
                    returnValue = new XamlMember(this, "IsActive", "Boolean");
                    returnValue.Getter = new Getter(get_1_AppWindow_IsActive);
                    returnValue.Setter = new Setter(set_1_AppWindow_IsActive);
                    break;

                case "PelroLor.Downloader.App.UserControls.AclDialog.DisplayTitle":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AclDialog");
                    returnValue = new XamlMember(this, "DisplayTitle", "String");
                    returnValue.Getter = new Getter(get_2_AclDialog_DisplayTitle);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.AclDialog.IsAccessRestrictedList":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AclDialog");
                    returnValue = new XamlMember(this, "IsAccessRestrictedList", "System.Collections.Generic.Dictionary`2<Boolean, String>");
                    returnValue.Getter = new Getter(get_3_AclDialog_IsAccessRestrictedList);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.AclDialog.AccessEntries":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AclDialog");
                    returnValue = new XamlMember(this, "AccessEntries", "System.Collections.ObjectModel.ObservableCollection`1<PelroLor.Downloader.ServiceDefinitions.AccessEntry>");
                    returnValue.Getter = new Getter(get_4_AclDialog_AccessEntries);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.ServiceDefinitions.AccessEntry.Sid":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.ServiceDefinitions.AccessEntry");
                    returnValue = new XamlMember(this, "Sid", "String");
                    returnValue.Getter = new Getter(get_5_AccessEntry_Sid);
                    returnValue.Setter = new Setter(set_5_AccessEntry_Sid);
                    break;

                case "PelroLor.Downloader.ServiceDefinitions.AccessEntry.Displayname":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.ServiceDefinitions.AccessEntry");
                    returnValue = new XamlMember(this, "Displayname", "String");
                    returnValue.Getter = new Getter(get_6_AccessEntry_Displayname);
                    returnValue.Setter = new Setter(set_6_AccessEntry_Displayname);
                    break;

                case "PelroLor.Downloader.App.UserControls.AuthenticationDialog.ConnectText":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AuthenticationDialog");
                    returnValue = new XamlMember(this, "ConnectText", "String");
                    returnValue.Getter = new Getter(get_7_AuthenticationDialog_ConnectText);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.AuthenticationDialog.UserName":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AuthenticationDialog");
                    returnValue = new XamlMember(this, "UserName", "String");
                    returnValue.Getter = new Getter(get_8_AuthenticationDialog_UserName);
                    returnValue.Setter = new Setter(set_8_AuthenticationDialog_UserName);
                    break;

                case "PelroLor.Downloader.App.UserControls.AuthenticationDialog.UserSecret":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AuthenticationDialog");
                    returnValue = new XamlMember(this, "UserSecret", "String");
                    returnValue.Getter = new Getter(get_9_AuthenticationDialog_UserSecret);
                    returnValue.Setter = new Setter(set_9_AuthenticationDialog_UserSecret);
                    break;

                case "PelroLor.Downloader.App.UserControls.AuthenticationDialog.SaveCredentials":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.AuthenticationDialog");
                    returnValue = new XamlMember(this, "SaveCredentials", "Boolean");
                    returnValue.Getter = new Getter(get_10_AuthenticationDialog_SaveCredentials);
                    returnValue.Setter = new Setter(set_10_AuthenticationDialog_SaveCredentials);
                    break;

                case "PelroLor.Downloader.App.UserControls.FolderDialog.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.FolderDialog");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.FolderViewModel");
                    returnValue.Getter = new Getter(get_11_FolderDialog_ViewModel);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.FolderDialog.SelectedPath":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.FolderDialog");
                    returnValue = new XamlMember(this, "SelectedPath", "String");
                    returnValue.Getter = new Getter(get_12_FolderDialog_SelectedPath);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.DialogTitle":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "DialogTitle", "String");
                    returnValue.Getter = new Getter(get_13_HttpConnectionDialog_DialogTitle);
                    returnValue.Setter = new Setter(set_13_HttpConnectionDialog_DialogTitle);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.ProviderName":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "ProviderName", "String");
                    returnValue.Getter = new Getter(get_14_HttpConnectionDialog_ProviderName);
                    returnValue.Setter = new Setter(set_14_HttpConnectionDialog_ProviderName);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.BaseUrl":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "BaseUrl", "String");
                    returnValue.Getter = new Getter(get_15_HttpConnectionDialog_BaseUrl);
                    returnValue.Setter = new Setter(set_15_HttpConnectionDialog_BaseUrl);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.UserName":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "UserName", "String");
                    returnValue.Getter = new Getter(get_16_HttpConnectionDialog_UserName);
                    returnValue.Setter = new Setter(set_16_HttpConnectionDialog_UserName);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.UserSecret":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "UserSecret", "String");
                    returnValue.Getter = new Getter(get_17_HttpConnectionDialog_UserSecret);
                    returnValue.Setter = new Setter(set_17_HttpConnectionDialog_UserSecret);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.IsBaseDataReadonly":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "IsBaseDataReadonly", "Boolean");
                    returnValue.Getter = new Getter(get_18_HttpConnectionDialog_IsBaseDataReadonly);
                    returnValue.Setter = new Setter(set_18_HttpConnectionDialog_IsBaseDataReadonly);
                    break;

                case "PelroLor.Downloader.App.UserControls.HttpConnectionDialog.ErrorMessage":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.HttpConnectionDialog");
                    returnValue = new XamlMember(this, "ErrorMessage", "String");
                    returnValue.Getter = new Getter(get_19_HttpConnectionDialog_ErrorMessage);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.LicenseDialog.DialogTitle":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.LicenseDialog");
                    returnValue = new XamlMember(this, "DialogTitle", "String");
                    returnValue.Getter = new Getter(get_20_LicenseDialog_DialogTitle);
                    returnValue.Setter = new Setter(set_20_LicenseDialog_DialogTitle);
                    break;

                case "PelroLor.Downloader.App.UserControls.LicenseDialog.LicenseType":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.LicenseDialog");
                    returnValue = new XamlMember(this, "LicenseType", "PelroLor.Downloader.App.Services.PaymentService.LicenseType");
                    returnValue.Getter = new Getter(get_21_LicenseDialog_LicenseType);
                    returnValue.Setter = new Setter(set_21_LicenseDialog_LicenseType);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "IsActive", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_22_ProgressRing_IsActive);
                    returnValue.Setter = new Setter(set_22_ProgressRing_IsActive);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "IsIndeterminate", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_23_ProgressRing_IsIndeterminate);
                    returnValue.Setter = new Setter(set_23_ProgressRing_IsIndeterminate);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "Maximum", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_24_ProgressRing_Maximum);
                    returnValue.Setter = new Setter(set_24_ProgressRing_Maximum);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "Minimum", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_25_ProgressRing_Minimum);
                    returnValue.Setter = new Setter(set_25_ProgressRing_Minimum);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                    returnValue.Getter = new Getter(get_26_ProgressRing_TemplateSettings);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    returnValue = new XamlMember(this, "Value", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_27_ProgressRing_Value);
                    returnValue.Setter = new Setter(set_27_ProgressRing_Value);
                    break;

                case "PelroLor.Downloader.App.UserControls.NewConnectionControl.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.NewConnectionControl");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.ConnectionAuthenticationViewModel");
                    returnValue.Getter = new Getter(get_28_NewConnectionControl_ViewModel);
                    returnValue.Setter = new Setter(set_28_NewConnectionControl_ViewModel);
                    break;

                case "PelroLor.Downloader.App.UserControls.OAuthAppDialog.Credentials":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.OAuthAppDialog");
                    returnValue = new XamlMember(this, "Credentials", "PelroLor.Downloader.App.ViewModels.AppCredentialViewModel");
                    returnValue.Getter = new Getter(get_29_OAuthAppDialog_Credentials);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.OAuthAppDialog.ConsumerKey":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.OAuthAppDialog");
                    returnValue = new XamlMember(this, "ConsumerKey", "String");
                    returnValue.Getter = new Getter(get_30_OAuthAppDialog_ConsumerKey);
                    returnValue.Setter = new Setter(set_30_OAuthAppDialog_ConsumerKey);
                    break;

                case "PelroLor.Downloader.App.UserControls.OAuthAppDialog.ConsumerSecret":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.OAuthAppDialog");
                    returnValue = new XamlMember(this, "ConsumerSecret", "String");
                    returnValue.Getter = new Getter(get_31_OAuthAppDialog_ConsumerSecret);
                    returnValue.Setter = new Setter(set_31_OAuthAppDialog_ConsumerSecret);
                    break;

                case "PelroLor.Downloader.App.UserControls.OAuthAppDialog.UserLabel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.OAuthAppDialog");
                    returnValue = new XamlMember(this, "UserLabel", "String");
                    returnValue.Getter = new Getter(get_32_OAuthAppDialog_UserLabel);
                    returnValue.Setter = new Setter(set_32_OAuthAppDialog_UserLabel);
                    break;

                case "PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog.DialogTitle":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog");
                    returnValue = new XamlMember(this, "DialogTitle", "String");
                    returnValue.Getter = new Getter(get_33_SalesforceConnectionDialog_DialogTitle);
                    returnValue.Setter = new Setter(set_33_SalesforceConnectionDialog_DialogTitle);
                    break;

                case "PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog.OAuthHelper":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog");
                    returnValue = new XamlMember(this, "OAuthHelper", "PelroLor.Downloader.App.Helpers.SalesforceOAuth2Helper");
                    returnValue.Getter = new Getter(get_34_SalesforceConnectionDialog_OAuthHelper);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog.SelectedApp":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog");
                    returnValue = new XamlMember(this, "SelectedApp", "String");
                    returnValue.Getter = new Getter(get_35_SalesforceConnectionDialog_SelectedApp);
                    returnValue.Setter = new Setter(set_35_SalesforceConnectionDialog_SelectedApp);
                    break;

                case "PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog.ShowLoading":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog");
                    returnValue = new XamlMember(this, "ShowLoading", "Boolean");
                    returnValue.Getter = new Getter(get_36_SalesforceConnectionDialog_ShowLoading);
                    returnValue.Setter = new Setter(set_36_SalesforceConnectionDialog_ShowLoading);
                    break;

                case "PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog.IsLoginCompleted":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.SalesforceConnectionDialog");
                    returnValue = new XamlMember(this, "IsLoginCompleted", "Boolean");
                    returnValue.Getter = new Getter(get_37_SalesforceConnectionDialog_IsLoginCompleted);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.WebView2.CanGoBack":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    returnValue = new XamlMember(this, "CanGoBack", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_38_WebView2_CanGoBack);
                    returnValue.Setter = new Setter(set_38_WebView2_CanGoBack);
                    break;

                case "Microsoft.UI.Xaml.Controls.WebView2.CanGoForward":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    returnValue = new XamlMember(this, "CanGoForward", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_39_WebView2_CanGoForward);
                    returnValue.Setter = new Setter(set_39_WebView2_CanGoForward);
                    break;

                case "Microsoft.UI.Xaml.Controls.WebView2.CoreWebView2":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    returnValue = new XamlMember(this, "CoreWebView2", "Microsoft.Web.WebView2.Core.CoreWebView2");
                    returnValue.Getter = new Getter(get_40_WebView2_CoreWebView2);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColor":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    returnValue = new XamlMember(this, "DefaultBackgroundColor", "Windows.UI.Color");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_41_WebView2_DefaultBackgroundColor);
                    returnValue.Setter = new Setter(set_41_WebView2_DefaultBackgroundColor);
                    break;

                case "Microsoft.UI.Xaml.Controls.WebView2.Source":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                    returnValue = new XamlMember(this, "Source", "System.Uri");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_42_WebView2_Source);
                    returnValue.Setter = new Setter(set_42_WebView2_Source);
                    break;

                case "PelroLor.Downloader.App.UserControls.WebViewDialog.DialogTitle":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.WebViewDialog");
                    returnValue = new XamlMember(this, "DialogTitle", "String");
                    returnValue.Getter = new Getter(get_43_WebViewDialog_DialogTitle);
                    returnValue.Setter = new Setter(set_43_WebViewDialog_DialogTitle);
                    break;

                case "PelroLor.Downloader.App.UserControls.WebViewDialog.DisplayUrl":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.WebViewDialog");
                    returnValue = new XamlMember(this, "DisplayUrl", "String");
                    returnValue.Getter = new Getter(get_44_WebViewDialog_DisplayUrl);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.WebViewDialog.IsHttps":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.WebViewDialog");
                    returnValue = new XamlMember(this, "IsHttps", "Boolean");
                    returnValue.Getter = new Getter(get_45_WebViewDialog_IsHttps);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.UserControls.WebViewDialog.SelectedApp":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.UserControls.WebViewDialog");
                    returnValue = new XamlMember(this, "SelectedApp", "String");
                    returnValue.Getter = new Getter(get_46_WebViewDialog_SelectedApp);
                    returnValue.Setter = new Setter(set_46_WebViewDialog_SelectedApp);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.Header":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "Header", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_47_Expander_Header);
                    returnValue.Setter = new Setter(set_47_Expander_Header);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "IsExpanded", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_48_Expander_IsExpanded);
                    returnValue.Setter = new Setter(set_48_Expander_IsExpanded);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_49_Expander_ExpandDirection);
                    returnValue.Setter = new Setter(set_49_Expander_ExpandDirection);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_50_Expander_HeaderTemplate);
                    returnValue.Setter = new Setter(set_50_Expander_HeaderTemplate);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_51_Expander_HeaderTemplateSelector);
                    returnValue.Setter = new Setter(set_51_Expander_HeaderTemplateSelector);
                    break;

                case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    returnValue = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
                    returnValue.Getter = new Getter(get_52_Expander_TemplateSettings);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserReorderColumns":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "CanUserReorderColumns", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_53_DataGrid_CanUserReorderColumns);
                    returnValue.Setter = new Setter(set_53_DataGrid_CanUserReorderColumns);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserResizeColumns":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "CanUserResizeColumns", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_54_DataGrid_CanUserResizeColumns);
                    returnValue.Setter = new Setter(set_54_DataGrid_CanUserResizeColumns);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.GridLinesVisibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "GridLinesVisibility", "CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_55_DataGrid_GridLinesVisibility);
                    returnValue.Setter = new Setter(set_55_DataGrid_GridLinesVisibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IsReadOnly":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "IsReadOnly", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_56_DataGrid_IsReadOnly);
                    returnValue.Setter = new Setter(set_56_DataGrid_IsReadOnly);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AutoGenerateColumns":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "AutoGenerateColumns", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_57_DataGrid_AutoGenerateColumns);
                    returnValue.Setter = new Setter(set_57_DataGrid_AutoGenerateColumns);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ItemsSource":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "ItemsSource", "System.Collections.IEnumerable");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_58_DataGrid_ItemsSource);
                    returnValue.Setter = new Setter(set_58_DataGrid_ItemsSource);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.VerticalScrollBarVisibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "VerticalScrollBarVisibility", "Microsoft.UI.Xaml.Controls.ScrollBarVisibility");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_59_DataGrid_VerticalScrollBarVisibility);
                    returnValue.Setter = new Setter(set_59_DataGrid_VerticalScrollBarVisibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_60_DataGrid_RowStyle);
                    returnValue.Setter = new Setter(set_60_DataGrid_RowStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.Columns":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "Columns", "System.Collections.ObjectModel.ObservableCollection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>");
                    returnValue.Getter = new Getter(get_61_DataGrid_Columns);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.ActualWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "ActualWidth", "Double");
                    returnValue.Getter = new Getter(get_62_DataGridColumn_ActualWidth);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserReorder":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "CanUserReorder", "Boolean");
                    returnValue.Getter = new Getter(get_63_DataGridColumn_CanUserReorder);
                    returnValue.Setter = new Setter(set_63_DataGridColumn_CanUserReorder);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserResize":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "CanUserResize", "Boolean");
                    returnValue.Getter = new Getter(get_64_DataGridColumn_CanUserResize);
                    returnValue.Setter = new Setter(set_64_DataGridColumn_CanUserResize);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CanUserSort":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "CanUserSort", "Boolean");
                    returnValue.Getter = new Getter(get_65_DataGridColumn_CanUserSort);
                    returnValue.Setter = new Setter(set_65_DataGridColumn_CanUserSort);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.CellStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "CellStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_66_DataGridColumn_CellStyle);
                    returnValue.Setter = new Setter(set_66_DataGridColumn_CellStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.ClipboardContentBinding":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "ClipboardContentBinding", "Microsoft.UI.Xaml.Data.Binding");
                    returnValue.Getter = new Getter(get_67_DataGridColumn_ClipboardContentBinding);
                    returnValue.Setter = new Setter(set_67_DataGridColumn_ClipboardContentBinding);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.DisplayIndex":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "DisplayIndex", "Int32");
                    returnValue.Getter = new Getter(get_68_DataGridColumn_DisplayIndex);
                    returnValue.Setter = new Setter(set_68_DataGridColumn_DisplayIndex);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.DragIndicatorStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "DragIndicatorStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_69_DataGridColumn_DragIndicatorStyle);
                    returnValue.Setter = new Setter(set_69_DataGridColumn_DragIndicatorStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.HeaderStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "HeaderStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_70_DataGridColumn_HeaderStyle);
                    returnValue.Setter = new Setter(set_70_DataGridColumn_HeaderStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Header":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "Header", "Object");
                    returnValue.Getter = new Getter(get_71_DataGridColumn_Header);
                    returnValue.Setter = new Setter(set_71_DataGridColumn_Header);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsAutoGenerated":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "IsAutoGenerated", "Boolean");
                    returnValue.Getter = new Getter(get_72_DataGridColumn_IsAutoGenerated);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsFrozen":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "IsFrozen", "Boolean");
                    returnValue.Getter = new Getter(get_73_DataGridColumn_IsFrozen);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.IsReadOnly":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "IsReadOnly", "Boolean");
                    returnValue.Getter = new Getter(get_74_DataGridColumn_IsReadOnly);
                    returnValue.Setter = new Setter(set_74_DataGridColumn_IsReadOnly);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.MaxWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "MaxWidth", "Double");
                    returnValue.Getter = new Getter(get_75_DataGridColumn_MaxWidth);
                    returnValue.Setter = new Setter(set_75_DataGridColumn_MaxWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.MinWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "MinWidth", "Double");
                    returnValue.Getter = new Getter(get_76_DataGridColumn_MinWidth);
                    returnValue.Setter = new Setter(set_76_DataGridColumn_MinWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.SortDirection":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "SortDirection", "System.Nullable`1<CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>");
                    returnValue.Getter = new Getter(get_77_DataGridColumn_SortDirection);
                    returnValue.Setter = new Setter(set_77_DataGridColumn_SortDirection);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Tag":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "Tag", "Object");
                    returnValue.Getter = new Getter(get_78_DataGridColumn_Tag);
                    returnValue.Setter = new Setter(set_78_DataGridColumn_Tag);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Visibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "Visibility", "Microsoft.UI.Xaml.Visibility");
                    returnValue.Getter = new Getter(get_79_DataGridColumn_Visibility);
                    returnValue.Setter = new Setter(set_79_DataGridColumn_Visibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridColumn.Width":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue = new XamlMember(this, "Width", "CommunityToolkit.WinUI.UI.Controls.DataGridLength");
                    returnValue.Getter = new Getter(get_80_DataGridColumn_Width);
                    returnValue.Setter = new Setter(set_80_DataGridColumn_Width);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HeadersVisibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "HeadersVisibility", "CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_81_DataGrid_HeadersVisibility);
                    returnValue.Setter = new Setter(set_81_DataGrid_HeadersVisibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AlternatingRowBackground":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "AlternatingRowBackground", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_82_DataGrid_AlternatingRowBackground);
                    returnValue.Setter = new Setter(set_82_DataGrid_AlternatingRowBackground);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AlternatingRowForeground":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "AlternatingRowForeground", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_83_DataGrid_AlternatingRowForeground);
                    returnValue.Setter = new Setter(set_83_DataGrid_AlternatingRowForeground);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AreRowDetailsFrozen":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "AreRowDetailsFrozen", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_84_DataGrid_AreRowDetailsFrozen);
                    returnValue.Setter = new Setter(set_84_DataGrid_AreRowDetailsFrozen);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.AreRowGroupHeadersFrozen":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "AreRowGroupHeadersFrozen", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_85_DataGrid_AreRowGroupHeadersFrozen);
                    returnValue.Setter = new Setter(set_85_DataGrid_AreRowGroupHeadersFrozen);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CanUserSortColumns":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "CanUserSortColumns", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_86_DataGrid_CanUserSortColumns);
                    returnValue.Setter = new Setter(set_86_DataGrid_CanUserSortColumns);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CellStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "CellStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_87_DataGrid_CellStyle);
                    returnValue.Setter = new Setter(set_87_DataGrid_CellStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ClipboardCopyMode":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "ClipboardCopyMode", "CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_88_DataGrid_ClipboardCopyMode);
                    returnValue.Setter = new Setter(set_88_DataGrid_ClipboardCopyMode);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnHeaderHeight":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "ColumnHeaderHeight", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_89_DataGrid_ColumnHeaderHeight);
                    returnValue.Setter = new Setter(set_89_DataGrid_ColumnHeaderHeight);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnHeaderStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "ColumnHeaderStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_90_DataGrid_ColumnHeaderStyle);
                    returnValue.Setter = new Setter(set_90_DataGrid_ColumnHeaderStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.ColumnWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "ColumnWidth", "CommunityToolkit.WinUI.UI.Controls.DataGridLength");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_91_DataGrid_ColumnWidth);
                    returnValue.Setter = new Setter(set_91_DataGrid_ColumnWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DataFetchSize":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "DataFetchSize", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_92_DataGrid_DataFetchSize);
                    returnValue.Setter = new Setter(set_92_DataGrid_DataFetchSize);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DragIndicatorStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "DragIndicatorStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_93_DataGrid_DragIndicatorStyle);
                    returnValue.Setter = new Setter(set_93_DataGrid_DragIndicatorStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.DropLocationIndicatorStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "DropLocationIndicatorStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_94_DataGrid_DropLocationIndicatorStyle);
                    returnValue.Setter = new Setter(set_94_DataGrid_DropLocationIndicatorStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.FrozenColumnCount":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "FrozenColumnCount", "Int32");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_95_DataGrid_FrozenColumnCount);
                    returnValue.Setter = new Setter(set_95_DataGrid_FrozenColumnCount);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HorizontalGridLinesBrush":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "HorizontalGridLinesBrush", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_96_DataGrid_HorizontalGridLinesBrush);
                    returnValue.Setter = new Setter(set_96_DataGrid_HorizontalGridLinesBrush);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.HorizontalScrollBarVisibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "HorizontalScrollBarVisibility", "Microsoft.UI.Xaml.Controls.ScrollBarVisibility");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_97_DataGrid_HorizontalScrollBarVisibility);
                    returnValue.Setter = new Setter(set_97_DataGrid_HorizontalScrollBarVisibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IsValid":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "IsValid", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_98_DataGrid_IsValid);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IncrementalLoadingThreshold":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "IncrementalLoadingThreshold", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_99_DataGrid_IncrementalLoadingThreshold);
                    returnValue.Setter = new Setter(set_99_DataGrid_IncrementalLoadingThreshold);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.IncrementalLoadingTrigger":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "IncrementalLoadingTrigger", "Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_100_DataGrid_IncrementalLoadingTrigger);
                    returnValue.Setter = new Setter(set_100_DataGrid_IncrementalLoadingTrigger);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.MaxColumnWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "MaxColumnWidth", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_101_DataGrid_MaxColumnWidth);
                    returnValue.Setter = new Setter(set_101_DataGrid_MaxColumnWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.MinColumnWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "MinColumnWidth", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_102_DataGrid_MinColumnWidth);
                    returnValue.Setter = new Setter(set_102_DataGrid_MinColumnWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowBackground":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowBackground", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_103_DataGrid_RowBackground);
                    returnValue.Setter = new Setter(set_103_DataGrid_RowBackground);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowDetailsTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowDetailsTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_104_DataGrid_RowDetailsTemplate);
                    returnValue.Setter = new Setter(set_104_DataGrid_RowDetailsTemplate);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowDetailsVisibilityMode":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowDetailsVisibilityMode", "CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_105_DataGrid_RowDetailsVisibilityMode);
                    returnValue.Setter = new Setter(set_105_DataGrid_RowDetailsVisibilityMode);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowForeground":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowForeground", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_106_DataGrid_RowForeground);
                    returnValue.Setter = new Setter(set_106_DataGrid_RowForeground);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeight":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowHeight", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_107_DataGrid_RowHeight);
                    returnValue.Setter = new Setter(set_107_DataGrid_RowHeight);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeaderWidth":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowHeaderWidth", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_108_DataGrid_RowHeaderWidth);
                    returnValue.Setter = new Setter(set_108_DataGrid_RowHeaderWidth);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowHeaderStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowHeaderStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_109_DataGrid_RowHeaderStyle);
                    returnValue.Setter = new Setter(set_109_DataGrid_RowHeaderStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectionMode":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "SelectionMode", "CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_110_DataGrid_SelectionMode);
                    returnValue.Setter = new Setter(set_110_DataGrid_SelectionMode);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedIndex":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "SelectedIndex", "Int32");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_111_DataGrid_SelectedIndex);
                    returnValue.Setter = new Setter(set_111_DataGrid_SelectedIndex);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedItem":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "SelectedItem", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_112_DataGrid_SelectedItem);
                    returnValue.Setter = new Setter(set_112_DataGrid_SelectedItem);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.VerticalGridLinesBrush":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "VerticalGridLinesBrush", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_113_DataGrid_VerticalGridLinesBrush);
                    returnValue.Setter = new Setter(set_113_DataGrid_VerticalGridLinesBrush);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.CurrentColumn":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "CurrentColumn", "CommunityToolkit.WinUI.UI.Controls.DataGridColumn");
                    returnValue.Getter = new Getter(get_114_DataGrid_CurrentColumn);
                    returnValue.Setter = new Setter(set_114_DataGrid_CurrentColumn);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowGroupHeaderPropertyNameAlternative":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowGroupHeaderPropertyNameAlternative", "String");
                    returnValue.Getter = new Getter(get_115_DataGrid_RowGroupHeaderPropertyNameAlternative);
                    returnValue.Setter = new Setter(set_115_DataGrid_RowGroupHeaderPropertyNameAlternative);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.RowGroupHeaderStyles":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "RowGroupHeaderStyles", "System.Collections.ObjectModel.ObservableCollection`1<Microsoft.UI.Xaml.Style>");
                    returnValue.Getter = new Getter(get_116_DataGrid_RowGroupHeaderStyles);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGrid.SelectedItems":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGrid");
                    returnValue = new XamlMember(this, "SelectedItems", "System.Collections.IList");
                    returnValue.Getter = new Getter(get_117_DataGrid_SelectedItems);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.Binding":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                    returnValue = new XamlMember(this, "Binding", "Microsoft.UI.Xaml.Data.Binding");
                    returnValue.Getter = new Getter(get_118_DataGridBoundColumn_Binding);
                    returnValue.Setter = new Setter(set_118_DataGridBoundColumn_Binding);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontFamily":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                    returnValue = new XamlMember(this, "FontFamily", "Microsoft.UI.Xaml.Media.FontFamily");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_119_DataGridTextColumn_FontFamily);
                    returnValue.Setter = new Setter(set_119_DataGridTextColumn_FontFamily);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontSize":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                    returnValue = new XamlMember(this, "FontSize", "Double");
                    returnValue.Getter = new Getter(get_120_DataGridTextColumn_FontSize);
                    returnValue.Setter = new Setter(set_120_DataGridTextColumn_FontSize);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                    returnValue = new XamlMember(this, "FontStyle", "Windows.UI.Text.FontStyle");
                    returnValue.Getter = new Getter(get_121_DataGridTextColumn_FontStyle);
                    returnValue.Setter = new Setter(set_121_DataGridTextColumn_FontStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.FontWeight":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                    returnValue = new XamlMember(this, "FontWeight", "Windows.UI.Text.FontWeight");
                    returnValue.Getter = new Getter(get_122_DataGridTextColumn_FontWeight);
                    returnValue.Setter = new Setter(set_122_DataGridTextColumn_FontWeight);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn.Foreground":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn");
                    returnValue = new XamlMember(this, "Foreground", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.Getter = new Getter(get_123_DataGridTextColumn_Foreground);
                    returnValue.Setter = new Setter(set_123_DataGridTextColumn_Foreground);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.ClipboardContentBinding":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                    returnValue = new XamlMember(this, "ClipboardContentBinding", "Microsoft.UI.Xaml.Data.Binding");
                    returnValue.Getter = new Getter(get_124_DataGridBoundColumn_ClipboardContentBinding);
                    returnValue.Setter = new Setter(set_124_DataGridBoundColumn_ClipboardContentBinding);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.EditingElementStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                    returnValue = new XamlMember(this, "EditingElementStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_125_DataGridBoundColumn_EditingElementStyle);
                    returnValue.Setter = new Setter(set_125_DataGridBoundColumn_EditingElementStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn.ElementStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn");
                    returnValue = new XamlMember(this, "ElementStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_126_DataGridBoundColumn_ElementStyle);
                    returnValue.Setter = new Setter(set_126_DataGridBoundColumn_ElementStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridRow.DetailsTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridRow");
                    returnValue = new XamlMember(this, "DetailsTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_127_DataGridRow_DetailsTemplate);
                    returnValue.Setter = new Setter(set_127_DataGridRow_DetailsTemplate);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridRow.DetailsVisibility":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridRow");
                    returnValue = new XamlMember(this, "DetailsVisibility", "Microsoft.UI.Xaml.Visibility");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_128_DataGridRow_DetailsVisibility);
                    returnValue.Setter = new Setter(set_128_DataGridRow_DetailsVisibility);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridRow.Header":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridRow");
                    returnValue = new XamlMember(this, "Header", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_129_DataGridRow_Header);
                    returnValue.Setter = new Setter(set_129_DataGridRow_Header);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridRow.HeaderStyle":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridRow");
                    returnValue = new XamlMember(this, "HeaderStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_130_DataGridRow_HeaderStyle);
                    returnValue.Setter = new Setter(set_130_DataGridRow_HeaderStyle);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridRow.IsValid":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridRow");
                    returnValue = new XamlMember(this, "IsValid", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_131_DataGridRow_IsValid);
                    returnValue.SetIsReadOnly();
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn.CellTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn");
                    returnValue = new XamlMember(this, "CellTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.Getter = new Getter(get_132_DataGridTemplateColumn_CellTemplate);
                    returnValue.Setter = new Setter(set_132_DataGridTemplateColumn_CellTemplate);
                    break;

                case "CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn.CellEditingTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn");
                    returnValue = new XamlMember(this, "CellEditingTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.Getter = new Getter(get_133_DataGridTemplateColumn_CellEditingTemplate);
                    returnValue.Setter = new Setter(set_133_DataGridTemplateColumn_CellEditingTemplate);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    returnValue = new XamlMember(this, "IsIndeterminate", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_134_ProgressBar_IsIndeterminate);
                    returnValue.Setter = new Setter(set_134_ProgressBar_IsIndeterminate);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    returnValue = new XamlMember(this, "ShowError", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_135_ProgressBar_ShowError);
                    returnValue.Setter = new Setter(set_135_ProgressBar_ShowError);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    returnValue = new XamlMember(this, "ShowPaused", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_136_ProgressBar_ShowPaused);
                    returnValue.Setter = new Setter(set_136_ProgressBar_ShowPaused);
                    break;

                case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    returnValue = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                    returnValue.Getter = new Getter(get_137_ProgressBar_TemplateSettings);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.Views.ConnectionPage.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Views.ConnectionPage");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.ConnectionViewModel");
                    returnValue.Getter = new Getter(get_138_ConnectionPage_ViewModel);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.Views.ConnectionPage.IsServiceLocal":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Views.ConnectionPage");
                    returnValue = new XamlMember(this, "IsServiceLocal", "Microsoft.UI.Xaml.Visibility");
                    returnValue.Getter = new Getter(get_139_ConnectionPage_IsServiceLocal);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "OpenPaneLength", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_140_NavigationView_OpenPaneLength);
                    returnValue.Setter = new Setter(set_140_NavigationView_OpenPaneLength);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "AlwaysShowHeader", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_141_NavigationView_AlwaysShowHeader);
                    returnValue.Setter = new Setter(set_141_NavigationView_AlwaysShowHeader);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsSettingsVisible", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_142_NavigationView_IsSettingsVisible);
                    returnValue.Setter = new Setter(set_142_NavigationView_IsSettingsVisible);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItemsSource", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_143_NavigationView_MenuItemsSource);
                    returnValue.Setter = new Setter(set_143_NavigationView_MenuItemsSource);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_144_NavigationView_IsBackButtonVisible);
                    returnValue.Setter = new Setter(set_144_NavigationView_IsBackButtonVisible);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsBackEnabled", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_145_NavigationView_IsBackEnabled);
                    returnValue.Setter = new Setter(set_145_NavigationView_IsBackEnabled);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_146_NavigationView_MenuItemTemplate);
                    returnValue.Setter = new Setter(set_146_NavigationView_MenuItemTemplate);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneFooter", "Microsoft.UI.Xaml.UIElement");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_147_NavigationView_PaneFooter);
                    returnValue.Setter = new Setter(set_147_NavigationView_PaneFooter);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_148_NavigationView_AutoSuggestBox);
                    returnValue.Setter = new Setter(set_148_NavigationView_AutoSuggestBox);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "CompactModeThresholdWidth", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_149_NavigationView_CompactModeThresholdWidth);
                    returnValue.Setter = new Setter(set_149_NavigationView_CompactModeThresholdWidth);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "CompactPaneLength", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_150_NavigationView_CompactPaneLength);
                    returnValue.Setter = new Setter(set_150_NavigationView_CompactPaneLength);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "ContentOverlay", "Microsoft.UI.Xaml.UIElement");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_151_NavigationView_ContentOverlay);
                    returnValue.Setter = new Setter(set_151_NavigationView_ContentOverlay);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_152_NavigationView_DisplayMode);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "ExpandedModeThresholdWidth", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_153_NavigationView_ExpandedModeThresholdWidth);
                    returnValue.Setter = new Setter(set_153_NavigationView_ExpandedModeThresholdWidth);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_154_NavigationView_FooterMenuItems);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "FooterMenuItemsSource", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_155_NavigationView_FooterMenuItemsSource);
                    returnValue.Setter = new Setter(set_155_NavigationView_FooterMenuItemsSource);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "Header", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_156_NavigationView_Header);
                    returnValue.Setter = new Setter(set_156_NavigationView_Header);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_157_NavigationView_HeaderTemplate);
                    returnValue.Setter = new Setter(set_157_NavigationView_HeaderTemplate);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsPaneOpen", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_158_NavigationView_IsPaneOpen);
                    returnValue.Setter = new Setter(set_158_NavigationView_IsPaneOpen);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_159_NavigationView_IsPaneToggleButtonVisible);
                    returnValue.Setter = new Setter(set_159_NavigationView_IsPaneToggleButtonVisible);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsPaneVisible", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_160_NavigationView_IsPaneVisible);
                    returnValue.Setter = new Setter(set_160_NavigationView_IsPaneVisible);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "IsTitleBarAutoPaddingEnabled", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_161_NavigationView_IsTitleBarAutoPaddingEnabled);
                    returnValue.Setter = new Setter(set_161_NavigationView_IsTitleBarAutoPaddingEnabled);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_162_NavigationView_MenuItemContainerStyle);
                    returnValue.Setter = new Setter(set_162_NavigationView_MenuItemContainerStyle);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_163_NavigationView_MenuItemContainerStyleSelector);
                    returnValue.Setter = new Setter(set_163_NavigationView_MenuItemContainerStyleSelector);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_164_NavigationView_MenuItemTemplateSelector);
                    returnValue.Setter = new Setter(set_164_NavigationView_MenuItemTemplateSelector);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_165_NavigationView_MenuItems);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_166_NavigationView_OverflowLabelMode);
                    returnValue.Setter = new Setter(set_166_NavigationView_OverflowLabelMode);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_167_NavigationView_PaneCustomContent);
                    returnValue.Setter = new Setter(set_167_NavigationView_PaneCustomContent);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_168_NavigationView_PaneDisplayMode);
                    returnValue.Setter = new Setter(set_168_NavigationView_PaneDisplayMode);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneHeader", "Microsoft.UI.Xaml.UIElement");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_169_NavigationView_PaneHeader);
                    returnValue.Setter = new Setter(set_169_NavigationView_PaneHeader);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneTitle", "String");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_170_NavigationView_PaneTitle);
                    returnValue.Setter = new Setter(set_170_NavigationView_PaneTitle);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_171_NavigationView_PaneToggleButtonStyle);
                    returnValue.Setter = new Setter(set_171_NavigationView_PaneToggleButtonStyle);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "SelectedItem", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_172_NavigationView_SelectedItem);
                    returnValue.Setter = new Setter(set_172_NavigationView_SelectedItem);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_173_NavigationView_SelectionFollowsFocus);
                    returnValue.Setter = new Setter(set_173_NavigationView_SelectionFollowsFocus);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "SettingsItem", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_174_NavigationView_SettingsItem);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_175_NavigationView_ShoulderNavigationEnabled);
                    returnValue.Setter = new Setter(set_175_NavigationView_ShoulderNavigationEnabled);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    returnValue = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_176_NavigationView_TemplateSettings);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "CompactPaneLength", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_177_NavigationViewItem_CompactPaneLength);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "HasUnrealizedChildren", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_178_NavigationViewItem_HasUnrealizedChildren);
                    returnValue.Setter = new Setter(set_178_NavigationViewItem_HasUnrealizedChildren);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_179_NavigationViewItem_Icon);
                    returnValue.Setter = new Setter(set_179_NavigationViewItem_Icon);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_180_NavigationViewItem_InfoBadge);
                    returnValue.Setter = new Setter(set_180_NavigationViewItem_InfoBadge);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "IsChildSelected", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_181_NavigationViewItem_IsChildSelected);
                    returnValue.Setter = new Setter(set_181_NavigationViewItem_IsChildSelected);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "IsExpanded", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_182_NavigationViewItem_IsExpanded);
                    returnValue.Setter = new Setter(set_182_NavigationViewItem_IsExpanded);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_183_NavigationViewItem_MenuItems);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "MenuItemsSource", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_184_NavigationViewItem_MenuItemsSource);
                    returnValue.Setter = new Setter(set_184_NavigationViewItem_MenuItemsSource);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    returnValue = new XamlMember(this, "SelectsOnInvoked", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_185_NavigationViewItem_SelectsOnInvoked);
                    returnValue.Setter = new Setter(set_185_NavigationViewItem_SelectsOnInvoked);
                    break;

                case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
                    returnValue = new XamlMember(this, "IsSelected", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_186_NavigationViewItemBase_IsSelected);
                    returnValue.Setter = new Setter(set_186_NavigationViewItemBase_IsSelected);
                    break;

                case "Microsoft.Xaml.Interactivity.Interaction.Behaviors":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Interaction");
                    returnValue = new XamlMember(this, "Behaviors", "Microsoft.Xaml.Interactivity.BehaviorCollection");
                    returnValue.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    returnValue.SetIsAttachable();
                    returnValue.Getter = new Getter(get_187_Interaction_Behaviors);
                    returnValue.Setter = new Setter(set_187_Interaction_Behaviors);
                    break;

                case "Microsoft.Xaml.Interactivity.Trigger.Actions":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger");
                    returnValue = new XamlMember(this, "Actions", "Microsoft.Xaml.Interactivity.ActionCollection");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_188_Trigger_Actions);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.Xaml.Interactions.Core.DataTriggerBehavior.Binding":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.DataTriggerBehavior");
                    returnValue = new XamlMember(this, "Binding", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_189_DataTriggerBehavior_Binding);
                    returnValue.Setter = new Setter(set_189_DataTriggerBehavior_Binding);
                    break;

                case "Microsoft.Xaml.Interactions.Core.DataTriggerBehavior.Value":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.DataTriggerBehavior");
                    returnValue = new XamlMember(this, "Value", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_190_DataTriggerBehavior_Value);
                    returnValue.Setter = new Setter(set_190_DataTriggerBehavior_Value);
                    break;

                case "Microsoft.Xaml.Interactions.Core.DataTriggerBehavior.ComparisonCondition":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.DataTriggerBehavior");
                    returnValue = new XamlMember(this, "ComparisonCondition", "Microsoft.Xaml.Interactions.Core.ComparisonConditionType");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_191_DataTriggerBehavior_ComparisonCondition);
                    returnValue.Setter = new Setter(set_191_DataTriggerBehavior_ComparisonCondition);
                    break;

                case "Microsoft.Xaml.Interactivity.Behavior.AssociatedObject":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Behavior");
                    returnValue = new XamlMember(this, "AssociatedObject", "Microsoft.UI.Xaml.DependencyObject");
                    returnValue.Getter = new Getter(get_192_Behavior_AssociatedObject);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.PropertyName":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                    returnValue = new XamlMember(this, "PropertyName", "Microsoft.UI.Xaml.PropertyPath");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_193_ChangePropertyAction_PropertyName);
                    returnValue.Setter = new Setter(set_193_ChangePropertyAction_PropertyName);
                    break;

                case "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.Value":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                    returnValue = new XamlMember(this, "Value", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_194_ChangePropertyAction_Value);
                    returnValue.Setter = new Setter(set_194_ChangePropertyAction_Value);
                    break;

                case "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.TargetObject":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                    returnValue = new XamlMember(this, "TargetObject", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_195_ChangePropertyAction_TargetObject);
                    returnValue.Setter = new Setter(set_195_ChangePropertyAction_TargetObject);
                    break;

                case "PelroLor.Downloader.App.Views.MainPage.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Views.MainPage");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.MainViewModel");
                    returnValue.Getter = new Getter(get_196_MainPage_ViewModel);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.SplitButton.Flyout":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    returnValue = new XamlMember(this, "Flyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_197_SplitButton_Flyout);
                    returnValue.Setter = new Setter(set_197_SplitButton_Flyout);
                    break;

                case "Microsoft.UI.Xaml.Controls.SplitButton.Command":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    returnValue = new XamlMember(this, "Command", "System.Windows.Input.ICommand");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_198_SplitButton_Command);
                    returnValue.Setter = new Setter(set_198_SplitButton_Command);
                    break;

                case "Microsoft.UI.Xaml.Controls.SplitButton.CommandParameter":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    returnValue = new XamlMember(this, "CommandParameter", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_199_SplitButton_CommandParameter);
                    returnValue.Setter = new Setter(set_199_SplitButton_CommandParameter);
                    break;

                case "PelroLor.Downloader.App.Views.ServicePage.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Views.ServicePage");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.ServiceViewModel");
                    returnValue.Getter = new Getter(get_200_ServicePage_ViewModel);
                    returnValue.SetIsReadOnly();
                    break;

                case "PelroLor.Downloader.App.Styles.BooleanStyleConverter.StyleIfTrue":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Styles.BooleanStyleConverter");
                    returnValue = new XamlMember(this, "StyleIfTrue", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_201_BooleanStyleConverter_StyleIfTrue);
                    returnValue.Setter = new Setter(set_201_BooleanStyleConverter_StyleIfTrue);
                    break;

                case "PelroLor.Downloader.App.Styles.BooleanStyleConverter.StyleIfFalse":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Styles.BooleanStyleConverter");
                    returnValue = new XamlMember(this, "StyleIfFalse", "Microsoft.UI.Xaml.Style");
                    returnValue.Getter = new Getter(get_202_BooleanStyleConverter_StyleIfFalse);
                    returnValue.Setter = new Setter(set_202_BooleanStyleConverter_StyleIfFalse);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "ItemTemplate", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_203_ItemsRepeater_ItemTemplate);
                    returnValue.Setter = new Setter(set_203_ItemsRepeater_ItemTemplate);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "ItemsSource", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_204_ItemsRepeater_ItemsSource);
                    returnValue.Setter = new Setter(set_204_ItemsRepeater_ItemsSource);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_205_ItemsRepeater_Background);
                    returnValue.Setter = new Setter(set_205_ItemsRepeater_Background);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "HorizontalCacheLength", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_206_ItemsRepeater_HorizontalCacheLength);
                    returnValue.Setter = new Setter(set_206_ItemsRepeater_HorizontalCacheLength);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_207_ItemsRepeater_ItemTransitionProvider);
                    returnValue.Setter = new Setter(set_207_ItemsRepeater_ItemTransitionProvider);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                    returnValue.Getter = new Getter(get_208_ItemsRepeater_ItemsSourceView);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_209_ItemsRepeater_Layout);
                    returnValue.Setter = new Setter(set_209_ItemsRepeater_Layout);
                    break;

                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    returnValue = new XamlMember(this, "VerticalCacheLength", "Double");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_210_ItemsRepeater_VerticalCacheLength);
                    returnValue.Setter = new Setter(set_210_ItemsRepeater_VerticalCacheLength);
                    break;

                case "PelroLor.Downloader.App.Views.SettingsPage.ViewModel":
                    userType = (XamlUserType)GetXamlTypeByName("PelroLor.Downloader.App.Views.SettingsPage");
                    returnValue = new XamlMember(this, "ViewModel", "PelroLor.Downloader.App.ViewModels.SettingsViewModel");
                    returnValue.Getter = new Getter(get_211_SettingsPage_ViewModel);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    returnValue.Getter = new Getter(get_212_TreeViewNode_Children);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "Content", "Object");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_213_TreeViewNode_Content);
                    returnValue.Setter = new Setter(set_213_TreeViewNode_Content);
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "Depth", "Int32");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_214_TreeViewNode_Depth);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "HasChildren", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_215_TreeViewNode_HasChildren);
                    returnValue.SetIsReadOnly();
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "HasUnrealizedChildren", "Boolean");
                    returnValue.Getter = new Getter(get_216_TreeViewNode_HasUnrealizedChildren);
                    returnValue.Setter = new Setter(set_216_TreeViewNode_HasUnrealizedChildren);
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "IsExpanded", "Boolean");
                    returnValue.SetIsDependencyProperty();
                    returnValue.Getter = new Getter(get_217_TreeViewNode_IsExpanded);
                    returnValue.Setter = new Setter(set_217_TreeViewNode_IsExpanded);
                    break;

                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                    userType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue = new XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                    returnValue.Getter = new Getter(get_218_TreeViewNode_Parent);
                    returnValue.SetIsReadOnly();
                    break;

                }
                return returnValue;
            }
    }
}
