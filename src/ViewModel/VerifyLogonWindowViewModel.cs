/*
 * Drives a modal dialog that checks whether the person at the keyboard holds the Administrator
 * role before a protected action continues, using whichever login modes LoginSystemInf enables.
 * The constructor binds itself as the window's DataContext and sets the captions and field
 * visibility for the active mode. OnOkCommand validates through UserManager (password, Active
 * Directory or OpenID), then sets Verified. When single sign-on finds an existing account to link,
 * the dialog turns into a link form and stays open, and the OpenID result is cached in two fields
 * so the next press reuses it instead of signing in again.
 */
using PRIVEVEX.Noah.CommonUtil;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Controls;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using log4net;
using NoahSystemCS_SharedLib;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UserManager.ViewModel
{
    /// <summary>
    /// 続行ボタンを押下する前にメッセージを表示する
    /// Before pressing the continue button, a message is displayed.
    /// </summary>
    public class VerifyLogonWindowViewModel : ViewModelBase
    {
        #region フィールド Fields

        /// <summary>
        /// 画面
        /// View
        /// </summary>
        private VerifyLogonWindow _verifyLogonWindow;

        private UserManager _userManager;

        private LoginSystemInf _loginSystemInf;

        /// <summary>
        /// Provider role cached from an OpenID sign-in that reached ExistsUnlinked; it stays at its
        /// default until then, and the cache is read on the next OK press only when it equals
        /// Administrator.
        /// </summary>
        private RoleID _openIDProviderType;

        /// <summary>
        /// User keys (upn or unique id) cached together with _openIDProviderType; null means no
        /// OpenID sign-in has been cached yet.
        /// </summary>
        private List<string> _openIDProviderKeyList;

        private ICommand _okCommand;

        private ICommand _cancelCommand;

        private string _userName;

        private string _caption;

        private string _info;

        private string _okButtonText;

        /// <summary>
        /// Bound to whether the user-name box can be edited; it is true only where the user types a
        /// name (UseNoahLogin or link mode).
        /// </summary>
        private bool _isUserNameEnabled;

        /// <summary>
        /// Visibility of the user-name row; it is collapsed for OpenID, where the identity comes
        /// from the token.
        /// </summary>
        private Visibility _userNameVisibility;

        private string _userPassword;

        /// <summary>
        /// Visibility of the password row; it is shown only for UseNoahLogin or after switching to
        /// link mode.
        /// </summary>
        private Visibility _userPasswordVisibility;
        #endregion

        #region 初期化 Init

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VerifyLogonWindowViewModel(VerifyLogonWindow verifyLogonWindow, UserManager userManager, LoginSystemInf loginSystemInf, ILog log)
        {
            // Starts unverified, so closing the window through Cancel or a failed check leaves
            // callers with false.
            Verified = false;
            this._verifyLogonWindow = verifyLogonWindow;
            // Binds the view to this instance, so the commands and properties below are what the
            // window's bindings resolve to.
            this._verifyLogonWindow.DataContext = this;
            this._userManager = userManager;
            this._loginSystemInf = loginSystemInf;
            l.log = log;

            this.OkButtonText = Text.Get("UserAdministrationRes:txtVerify");
            this.Info = Text.Get("UserAdministrationRes:txtVerifyAdminlogin");

            // UseNoahLogin and UseActiveDirectory are exclusive here, but UseOpenID is tested
            // separately and, when set, overrides the caption and hides both fields whatever was
            // chosen above.
            if (this._loginSystemInf.UseNoahLogin)
            {
                this.Caption = Text.Get("UserAdministrationRes:txtVerifyYourNoahAccountCaption");
                this.UserPasswordVisibility = this.UserNameVisibility = Visibility.Visible;
                this.IsUserNameEnabled = true;
            }
            else if (this._loginSystemInf.UseActiveDirectory)
            {
                this.Caption = Text.Get("UserAdministrationRes:txtVerifyYourActiveDirectoryAccountCaption");
                this.UserNameVisibility = System.Windows.Visibility.Visible;
                this.UserPasswordVisibility = System.Windows.Visibility.Collapsed;
                this.IsUserNameEnabled = false;
                RoleID activeDirectoryRoleId;
                string[] principalValues;
                // The Windows identity is looked up at once so the read-only name box shows the
                // first principal value; if the lookup fails, UserName stays null.
                if (UserLoginControlViewModel.GetActiveDirectoryUser(out principalValues, out activeDirectoryRoleId, this._loginSystemInf))
                    this.UserName = principalValues.First();
            }

            if (this._loginSystemInf.UseOpenID)
            {
                this.Caption = Text.Get("UserAdministrationRes:txtVerifyYourOpenIDAccountCaption");
                this.UserPasswordVisibility = this.UserNameVisibility = System.Windows.Visibility.Collapsed;
                this.IsUserNameEnabled = false;
            }
        }
        #endregion

        #region プロパティ Properties


        /// <summary>
        /// ユーザー確認の状態です。true: ユーザー管理者でログイン済み。 false: ユーザー管理者ではない。
        /// </summary>
        public bool Verified { get; private set; }

        /// <summary>
        /// Created on first access and reused, so every binding gets the same command instance.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (this._okCommand == null)
                {
                    this._okCommand = new DelegateCommand<object>(OnOkCommand);
                }
                return this._okCommand;
            }
        }

        private static bool RoleOrGroupCompare(string userRoleOrGroup, string noahRoleOrGroup)
        {
            // Strips braces, lower-cases and trims both sides, then tests a suffix match: "
            // Tenant/{Admins} " becomes "tenant/admins", "Admins" becomes "admins", and the result
            // is true.
            return userRoleOrGroup.Replace("{", "").Replace("}", "").ToLowerInvariant().Trim().EndsWith(noahRoleOrGroup.Replace("{", "").Replace("}", "").ToLowerInvariant().Trim());
        }

        /// <summary>
        /// [続行]ボタンを選択します
        /// </summary>
        /// <param name="obj"></param>
        private void OnOkCommand(object obj)
        {
            // Set when the dialog must stay open for linking or after an already-linked message;
            // it decides the Close call at the end.
            bool linkNoahAccount = false;
            User user = null;
            if (this._loginSystemInf.UseNoahLogin)
            {
                l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: Login method: UseNoahLogin");
                user = this._userManager.ValidateUser(this.UserName, this.UserPassword, true);
            }
            // The three mode checks are independent ifs, so when several are enabled a later mode
            // replaces user only once it reaches its own validation call.
            if (this._loginSystemInf.UseActiveDirectory)
            {
                l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: Login method: UseActiveDirectory");
                RoleID activeDirectoryRoleId = RoleID.Undefined;
                string[] principalValues;
                // Validation runs only when the current Windows principal can be resolved;
                // otherwise user keeps any earlier value.
                if (UserLoginControlViewModel.GetActiveDirectoryUser(out principalValues, out activeDirectoryRoleId, this._loginSystemInf))
                {
                    ValidateUserResult noahResult;
                    user = this._userManager.ValidateUserSingleSignOn(
                        principalValues,
                        LoginProvider.ActiveDirectory,
                        activeDirectoryRoleId,
                        this.UserName,
                        this.UserPassword, out noahResult);
                    // An existing account that is not yet linked turns the dialog into a link
                    // form: the name is cleared and both fields are shown, so the next press sends
                    // the typed credentials with the same principal values.
                    if (noahResult == ValidateUserResult.ExistsUnlinked)
                    {
                        this.OkButtonText = Text.Get("UserAdministrationRes:txtLink");
                        this.Caption = Text.Get("UserAdministrationRes:txtLinkToNoahAccountCaption");
                        this.Info = Text.Get("UserAdministrationRes:txtLinkToNoahAccountAD");
                        this.UserName = "";
                        this.IsUserNameEnabled = true;
                        this.UserPasswordVisibility = this.UserNameVisibility = Visibility.Visible;
                        linkNoahAccount = true;
                    }
                    // Also keeps the window open, so the user sees the message and can cancel or
                    // retry.
                    if (noahResult == ValidateUserResult.ExistsLinked)
                    {
                        CustomMessageBox.Show(Text.Get("UserAdministrationRes:txtAlreadyLinkedAD"));
                        linkNoahAccount = true;
                    }
                }
            }
            if (this._loginSystemInf.UseOpenID)
            {
                l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: Login method: UseOpenID");

                try
                {
                    RoleID openIDProviderType = RoleID.Undefined;
                    List<string> openIDUserKeyList = new List<string>();

                    // On the press that follows an OpenID ExistsUnlinked result, the cached
                    // Administrator role and keys are reused, so the user is not prompted to sign
                    // in again while linking.
                    if (this._openIDProviderType == RoleID.Administrator && this._openIDProviderKeyList != null)
                    {
                        openIDProviderType = this._openIDProviderType;
                        openIDUserKeyList = this._openIDProviderKeyList;
                    }
                    else
                    {
                        l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: OpenIDAuthority='{0}' OpenIDResource='{1}' OpenIDClientId='{2}' OpenIDRedirectUrl='{3}' ",
                            this._loginSystemInf.OpenIDAuthority,
                            this._loginSystemInf.OpenIDResource,
                            this._loginSystemInf.OpenIDClientId,
                            this._loginSystemInf.OpenIDRedirectUrl);

                        l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: RoleOrGroupAdministrator='{0}' RoleOrGroupLevel1User='{1}' RoleOrGroupLevel2User='{2}'",
                            this._loginSystemInf.RoleOrGroupAdministrator,
                            this._loginSystemInf.RoleOrGroupLevel1User,
                            this._loginSystemInf.RoleOrGroupLevel2User);

                        // PromptBehavior.Always forces the interactive sign-in each time, and
                        // .Result waits for the token on the calling thread.
                        AuthenticationResult authenticationResult = new AuthenticationContext(this._loginSystemInf.OpenIDAuthority)
                            .AcquireTokenAsync(this._loginSystemInf.OpenIDResource, this._loginSystemInf.OpenIDClientId, new Uri(this._loginSystemInf.OpenIDRedirectUrl), new PlatformParameters(PromptBehavior.Always)).Result;

                        var tokenHandler = new JwtSecurityTokenHandler();
                        var accessDecodedToken = tokenHandler.ReadJwtToken(authenticationResult.AccessToken);
                        // Only "roles" and "groups" claim values from the access token are used to
                        // derive the provider role.
                        var claims = accessDecodedToken.Claims.Where(c => { return c.Type == "roles" || c.Type == "groups"; }).Select(c => { return c.Value; }).ToArray();
                        try
                        {
                            // The role is threaded through each call, so the outcome depends on
                            // every claim; an exception ends the loop and keeps the value reached
                            // so far.
                            foreach (string claim in claims)
                            {
                                RoleID? match;
                                openIDProviderType = UserLoginControlViewModel.GetProviderType(this._loginSystemInf, claim, openIDProviderType, out match);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        var idDecodedToken = tokenHandler.ReadJwtToken(authenticationResult.IdToken);
                        // The key comes from the ID token's "upn" claim, or from UserInfo.UniqueId
                        // when that claim is missing.
                        openIDUserKeyList.Add(idDecodedToken.Claims.FirstOrDefault(c => c.Type == "upn")?.Value ?? authenticationResult.UserInfo.UniqueId);

                        // For the Azure AD Graph resource, group membership is also queried; the
                        // checks run from lowest to highest, so a user in both the Level1 and
                        // Administrator groups ends as Administrator.
                        if (this._loginSystemInf.OpenIDResource.StartsWith("https://graph.windows.net"))
                        {
                            RoleID matchedOpenIDProviderType = RoleID.Undefined;
                            if (UserLoginControlViewModel.IsMemberOfGroupFromAzureAdGraph(this._loginSystemInf.OpenIDAuthority, authenticationResult.AccessToken, authenticationResult.UserInfo.UniqueId, this._loginSystemInf.RoleOrGroupLevel2User))
                            {
                                matchedOpenIDProviderType = RoleID.Level2User;
                            }
                            if (UserLoginControlViewModel.IsMemberOfGroupFromAzureAdGraph(this._loginSystemInf.OpenIDAuthority, authenticationResult.AccessToken, authenticationResult.UserInfo.UniqueId, this._loginSystemInf.RoleOrGroupLevel1User))
                            {
                                matchedOpenIDProviderType = RoleID.Level1User;
                            }
                            if (UserLoginControlViewModel.IsMemberOfGroupFromAzureAdGraph(this._loginSystemInf.OpenIDAuthority, authenticationResult.AccessToken, authenticationResult.UserInfo.UniqueId, this._loginSystemInf.RoleOrGroupAdministrator))
                            {
                                matchedOpenIDProviderType = RoleID.Administrator;
                            }

                            // Combines the Graph-derived role with the claim-derived one to give
                            // the final provider role.
                            openIDProviderType = UserLoginControlViewModel.DetermineProviderType(matchedOpenIDProviderType, openIDProviderType);
                        }
                    }

                    l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand:LoginProvider.OpenID: providerKeys='{0}' providerType={1}",
                        string.Join("','", openIDUserKeyList),
                        openIDProviderType);

                    // Only an Administrator provider role goes on to account validation; any other
                    // role leaves user unchanged, which usually means Verified becomes false.
                    if (openIDProviderType == RoleID.Administrator)
                    {
                        ValidateUserResult noahResult;
                        user = this._userManager.ValidateUserSingleSignOn(
                            openIDUserKeyList.ToArray(),
                            LoginProvider.OpenID,
                            openIDProviderType,
                            this.UserName,
                            this.UserPassword, out noahResult);
                        if (noahResult == ValidateUserResult.ExistsUnlinked)
                        {
                            // The role and keys are cached only in this branch, which is what the
                            // reuse check near the top of the OpenID block depends on.
                            this._openIDProviderType = openIDProviderType;
                            this._openIDProviderKeyList = openIDUserKeyList;

                            this.OkButtonText = Text.Get("UserAdministrationRes:txtLink");
                            this.Caption = Text.Get("UserAdministrationRes:txtLinkToNoahAccountCaption");
                            this.Info = Text.Get("UserAdministrationRes:txtLinkToNoahAccountOpenID");
                            this.UserName = "";
                            this.IsUserNameEnabled = true;
                            this.UserPasswordVisibility = this.UserNameVisibility = Visibility.Visible;
                            linkNoahAccount = true;
                        }
                        if (noahResult == ValidateUserResult.ExistsLinked)
                        {
                            CustomMessageBox.Show(Text.Get("UserAdministrationRes:txtAlreadyLinkedOpenID"));
                            linkNoahAccount = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    l.log.ErrorFormat("VerifyLogonWindowViewModel.OnOkCommand: Exception caught: {0}", ex);
                }
            }

            // Verification needs a user with a non-null role whose RoleID is Administrator; a
            // validated Level1 user still gives false.
            this.Verified = user != null && user.Role != null && user.Role.RoleID == RoleID.Administrator;
            l.log.DebugFormat("VerifyLogonWindowViewModel.OnOkCommand: Verified={0}", Verified);

            // In link mode the window stays open so the same dialog can collect the account
            // credentials on the next OK press.
            if (linkNoahAccount == false)
            {
                this._verifyLogonWindow.Close();
            }
        }

        /// <summary>
        /// 指定したテキスト名を取得します
        /// </summary>
        /// <param name="TextName"></param>
        /// <returns></returns>
        private string LoadText(string TextName)
        {
            // Prefixes the resource set name, so "txtLink" is looked up as
            // "UserAdministrationRes:txtLink".
            return Text.Get("UserAdministrationRes:" + TextName);
        }

        //button command
        public ICommand CancelCommand
        {
            // Lazily created once, like OkCommand.
            get
            {
                if (this._cancelCommand == null)
                {
                    this._cancelCommand = new DelegateCommand<object>(OnCancelCommand);
                }
                return this._cancelCommand;
            }
        }

        /// <summary>
        /// [取消]ボタンを選択します
        /// </summary>
        /// <param name="obj"></param>
        private void OnCancelCommand(object obj)
        {
            // Closes without touching Verified, so it keeps false, or whatever an earlier OK press
            // set while link mode kept the window open.
            this._verifyLogonWindow.Close();
        }

        /// <summary>
        /// Like the other bindable properties below, the setter raises PropertyChanged only when
        /// the value really changes, so setting the same value again sends no notification.
        /// </summary>
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                if (this._userName != value)
                {
                    this._userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Header text; it switches between the mode-specific verify caption and the link caption.
        /// </summary>
        public string Caption
        {
            get
            {
                return this._caption;
            }
            set
            {
                if (this._caption != value)
                {
                    this._caption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }

        /// <summary>
        /// Explanatory text under the caption; in link mode it names the provider (AD or OpenID)
        /// being linked.
        /// </summary>
        public string Info
        {
            get
            {
                return this._info;
            }
            set
            {
                if (this._info != value)
                {
                    this._info = value;
                    OnPropertyChanged("Info");
                }
            }
        }

        /// <summary>
        /// Label of the OK button; it changes from the verify text to the link text once linking is
        /// required.
        /// </summary>
        public string OkButtonText
        {
            get
            {
                return this._okButtonText;
            }
            set
            {
                if (this._okButtonText != value)
                {
                    this._okButtonText = value;
                    OnPropertyChanged("OkButtonText");
                }
            }
        }

        public bool IsUserNameEnabled
        {
            get
            {
                return this._isUserNameEnabled;
            }
            set
            {
                if (this._isUserNameEnabled != value)
                {
                    this._isUserNameEnabled = value;
                    OnPropertyChanged("IsUserNameEnabled");
                }
            }
        }

        public Visibility UserNameVisibility
        {
            get
            {
                return this._userNameVisibility;
            }
            set
            {
                if (this._userNameVisibility != value)
                {
                    this._userNameVisibility = value;
                    OnPropertyChanged("UserNameVisibility");
                }
            }
        }

        /// <summary>
        /// Passed to ValidateUser for UseNoahLogin and to ValidateUserSingleSignOn, where in link
        /// mode it carries the password of the account being linked.
        /// </summary>
        public string UserPassword
        {
            get
            {
                return this._userPassword;
            }
            set
            {
                if (this._userPassword != value)
                {
                    this._userPassword = value;
                    OnPropertyChanged("UserPassword");
                }
            }
        }

        /// <summary>
        /// Collapsed for Active Directory and OpenID until link mode shows it.
        /// </summary>
        public Visibility UserPasswordVisibility
        {
            get
            {
                return this._userPasswordVisibility;
            }
            set
            {
                if (this._userPasswordVisibility != value)
                {
                    this._userPasswordVisibility = value;
                    OnPropertyChanged("UserPasswordVisibility");
                }
            }
        }
        #endregion
    }
}
