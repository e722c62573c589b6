/*
 * Holds one user's login, target and proxy settings for a panel and validates them through
 * IDataErrorInfo. Bindings query the indexer with a property name, and it returns null when that
 * property is valid or a resource message when it is not. The proxy address and port are checked
 * only while UseProxy is true. For that reason UseProxy also announces changes to those two
 * properties. SetNewValue copies every setting from another instance through the setters, so only
 * the values that actually differ produce notifications.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using NORRIRA.Equipment.SocialNetwork.App.Common;
using NORRIRA.Equipment.SocialNetwork.App.Properties;

namespace NORRIRA.Equipment.SocialNetwork.App.ViewModels
{
    public class UserViewModel : BaseViewModel, IDataErrorInfo
    {
        private String panelLabel;
        private String socialNetwork;
        private String userName;
        private String password;
        private String targetUser;
        private NetworkInfo targetNetworkInterface;
        private Boolean useProxy;
        private String proxyAddress;
        private Int32 proxyPort;
        private BehaviorType behaviorType;

        /// <summary>
        /// The defaults are a Master role, the "Weibo" network, the shared NetworkInfo.Auto
        /// interface, no proxy and port 80. The string fields start empty instead of null.
        /// </summary>
        public UserViewModel()
        {
            this.panelLabel = "User";
            this.behaviorType = BehaviorType.Master;
            this.socialNetwork = "Weibo";
            this.userName = String.Empty;
            this.password = String.Empty;
            this.targetUser = String.Empty;
            this.targetNetworkInterface = NetworkInfo.Auto;
            this.useProxy = false;
            this.proxyAddress = String.Empty;
            this.proxyPort = 80;
        }

        /// <summary>
        /// Each field goes through its property setter rather than the backing field, so a change
        /// notification goes out only for values that differ. A null newValue throws on the first
        /// read. TargetNetworkInterface is copied by reference, so both instances then share the
        /// same NetworkInfo.
        /// </summary>
        public void SetNewValue(UserViewModel newValue)
        {
            this.PanelLabel = newValue.PanelLabel;
            this.Behavior = newValue.Behavior;
            this.SocialNetwork = newValue.SocialNetwork;
            this.UserName = newValue.UserName;
            this.Password = newValue.Password;
            this.TargetUser = newValue.TargetUser;
            this.TargetNetworkInterface = newValue.TargetNetworkInterface;
            this.UseProxy = newValue.UseProxy;
            this.ProxyAddress = newValue.ProxyAddress;
            this.ProxyPort = newValue.ProxyPort;
        }

        public String PanelLabel
        {
            get
            {
                return this.panelLabel;
            }

            set
            {
                if (this.panelLabel != value)
                {
                    this.panelLabel = value;
                    this.OnPropertyChanged("PanelLabel");
                }
            }
        }

        public BehaviorType Behavior
        {
            get
            {
                return this.behaviorType;
            }

            set
            {
                if (this.behaviorType != value)
                {
                    this.behaviorType = value;
                    this.OnPropertyChanged("Behavior");
                }
            }
        }

        public String SocialNetwork
        {
            get
            {
                return this.socialNetwork;
            }

            set
            {
                if (this.socialNetwork != value)
                {
                    this.socialNetwork = value;
                    this.OnPropertyChanged("SocialNetwork");
                }
            }
        }

        public String UserName
        {
            get
            {
                return this.userName;
            }

            set
            {
                if (this.userName != value)
                {
                    this.userName = value;
                    this.OnPropertyChanged("UserName");
                }
            }
        }

        public String Password
        {
            get
            {
                return this.password;
            }

            set
            {
                if (this.password != value)
                {
                    this.password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        public String TargetUser
        {
            get
            {
                return this.targetUser;
            }

            set
            {
                if (this.targetUser != value)
                {
                    this.targetUser = value;
                    this.OnPropertyChanged("TargetUser");
                }
            }
        }

        public NetworkInfo TargetNetworkInterface
        {
            get
            {
                return this.targetNetworkInterface;
            }

            set
            {
                if (this.targetNetworkInterface != value)
                {
                    this.targetNetworkInterface = value;
                    this.OnPropertyChanged("TargetNetworkInterface");
                }
            }
        }

        public Boolean UseProxy
        {
            get
            {
                return this.useProxy;
            }

            // The address and port are validated only while useProxy is true, so their error state
            // changes with this flag. Announcing them here lets listeners re-read them and pick up
            // the new validation result.
            set
            {
                if (this.useProxy != value)
                {
                    this.useProxy = value;
                    this.OnPropertyChanged("UseProxy");
                    this.OnPropertyChanged("ProxyAddress");
                    this.OnPropertyChanged("ProxyPort");
                }
            }
        }

        public String ProxyAddress
        {
            get
            {
                return this.proxyAddress;
            }

            set
            {
                if (this.proxyAddress != value)
                {
                    this.proxyAddress = value;
                    this.OnPropertyChanged("ProxyAddress");
                }
            }
        }

        public Int32 ProxyPort
        {
            get
            {
                return this.proxyPort;
            }

            set
            {
                if (this.proxyPort != value)
                {
                    this.proxyPort = value;
                    this.OnPropertyChanged("ProxyPort");
                }
            }
        }

        /// <summary>
        /// Object-level errors are never reported; all validation is per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the branch that matches columnName sets a message, and a null result means the
        /// property passed. Names not listed here, such as SocialNetwork, always return null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string message = null;
                if (columnName == "UserName")
                {
                    // Null and empty both count as missing, and the format is checked only when
                    // the name is present.
                    if (string.IsNullOrEmpty(this.UserName))
                    {
                        message = Resources.ErrorStringUsernameRequired;
                    }
                    else
                    {
                        Regex regex = new Regex(@"^[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                        RegexOptions.IgnoreCase);
                        if (!regex.IsMatch(this.UserName))
                        {
                            message = Resources.ErrorStringUsernameFormat;
                        }
                    }
                }

                // Only presence is checked; any non-empty password passes.
                if (columnName == "Password")
                {
                    if (string.IsNullOrEmpty(this.Password))
                    {
                        message = Resources.ErrorStringPasswordRequired;
                    }
                }

                if (columnName == "TargetUser")
                {
                    if (string.IsNullOrEmpty(this.TargetUser))
                    {
                        message = Resources.ErrorStringTargetUserRequired;
                    }
                }

                // With the proxy off, ProxyAddress and ProxyPort return null even if they hold bad
                // values.
                if (this.useProxy)
                {
                    if (columnName == "ProxyAddress")
                    {
                        if (string.IsNullOrEmpty(this.ProxyAddress))
                        {
                            message = Resources.ErrorStringProxyAddressRequired;
                        }
                        else
                        {
                            Regex regex = new Regex(@"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$", RegexOptions.IgnoreCase);
                            if (!regex.IsMatch(this.ProxyAddress))
                            {
                                message = Resources.ErrorStringProxyAddressFormat;
                            }
                        }
                    }

                    if (columnName == "ProxyPort")
                    {
                        // This is the TCP/UDP port range. Port 0 and negative values are rejected,
                        // and so is anything above 65535.
                        if (this.ProxyPort < 1 || this.ProxyPort > 65535)
                        {
                            message = Resources.ErrorStringProxyPortFormat;
                        }
                    }
                }

                return message;
            }
        }
    }
}
