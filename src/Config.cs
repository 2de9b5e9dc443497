/*
 * Holds the program's settings and login state as a bindable object. Each property setter stores a
 * new value only when it differs from the old one, then raises PropertyChanged with the property's
 * name, so bound views refresh only on real changes. Properties marked JsonIgnore (login prompt
 * flags, height, both password fields and the two callbacks) are left out of Newtonsoft.Json
 * serialization, while the rest persist. The owner supplies the Save and DoLogin callbacks:
 * changing Login calls Save, and typing into PasswordInput can finish a login by matching Password
 * while the prompt is shown.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FreeFrp
{
    public class Config : INotifyPropertyChanged
    {
        public Config()
        {
        }

        /// <summary>
        /// These defaults apply to new instances; Newtonsoft.Json deserialization overwrites them
        /// through the setters only for keys present in the JSON.
        /// </summary>
        string title = "FreeFrp";
        public string Title
        {
            get => title;
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // event.
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged();
                }
            }
        }

        string name = "FreeFrp";
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts as null because it has no default, unlike Title, Name and IP.
        /// </summary>
        string portForwardKey;
        public string PortForwardKey
        {
            get => portForwardKey;
            set
            {
                if (portForwardKey != value)
                {
                    portForwardKey = value;
                    OnPropertyChanged();
                }
            }
        }

        string ip = "127.0.0.1";
        public string IP
        {
            get => ip;
            set
            {
                if (ip != value)
                {
                    ip = value;
                    OnPropertyChanged();
                }
            }
        }

        int? port;
        public int? Port
        {
            get => port;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different,
                // so null to 8080 raises an event but null to null does not.
                if (!Nullable.Equals(port, value))
                {
                    port = value;
                    OnPropertyChanged();
                }
            }
        }

        bool login = true;
        public bool Login
        {
            get => login; set
            {
                if (login != value)
                {
                    login = value;
                    // Save runs before listeners hear of the change, and only when the value
                    // really flips, because the call sits inside the inequality check.
                    OnLoginChanged();
                    OnPropertyChanged();
                }
            }
        }

        bool encryption;
        public bool Encryption
        {
            get => encryption;
            set
            {
                if (encryption != value)
                {
                    encryption = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gates OnPasswordInput, so a matching password does nothing unless the prompt is showing.
        /// </summary>
        bool showLogin = false;
        [JsonIgnore]
        public bool ShowLogin
        {
            get => showLogin;
            set
            {
                if (showLogin != value)
                {
                    showLogin = value;
                    OnPropertyChanged();
                }
            }
        }
        bool loginOK = true;

        [JsonIgnore]
        public bool LoginOK
        {
            get => loginOK;
            set
            {
                if (loginOK != value)
                {
                    loginOK = value;
                    OnPropertyChanged();
                }
            }
        }
        int? height;
        [JsonIgnore]
        public int? Height
        {
            get => height;
            set
            {
                if (!Nullable.Equals(height, value))
                {
                    height = value;
                    OnPropertyChanged();
                }
            }
        }

        string password;
        [JsonIgnore]
        public string Password
        {
            get => password;
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged();
                }
            }
        }
        string passwordinput;
        [JsonIgnore]
        public string PasswordInput
        {
            get => passwordinput;
            set
            {
                if (passwordinput != value)
                {
                    passwordinput = value; 
                    // The login check runs before PasswordInput's own notification, so any
                    // ShowLogin and LoginOK changes are raised ahead of it.
                    OnPasswordInput();
                    OnPropertyChanged();
                }
            }
        }
        void OnLoginChanged()
        {
            Save?.Invoke();
        }

        private void OnPasswordInput()
        {
            // Example: with Password "abc", ShowLogin true and DoLogin set, typing "ab" does
            // nothing, while "abc" hides the prompt, sets LoginOK and calls DoLogin; because
            // ShowLogin is now false, later matching input does not call DoLogin again.
            if (ShowLogin && DoLogin != null && PasswordInput == Password)
            {
                ShowLogin = false;
                LoginOK = true;
                DoLogin.Invoke();
            }
        }

        Action doLogin;
        [JsonIgnore]
        public Action DoLogin
        {
            get => doLogin;
            set
            {
                // Delegate equality compares target and method, so reassigning the same method on
                // the same object counts as no change.
                if (!Equals(doLogin, value))
                {
                    doLogin = value;
                    OnPropertyChanged();
                }
            }
        }

        Action save;
        [JsonIgnore]
        public Action Save
        {
            get => save;
            set
            {
                if (!Equals(save, value))
                {
                    save = value;
                    OnPropertyChanged();
                }
            }
        }

        bool vip;
        public bool VIP
        {
            get => vip;
            set
            {
                if (vip != value)
                {
                    vip = value;
                    OnPropertyChanged();
                }
            }
        }

        bool xtcp;
        public bool XTCP
        {
            get => xtcp;
            set
            {
                if (xtcp != value)
                {
                    xtcp = value;
                    OnPropertyChanged();
                }
            }
        }

        bool stcp;
        public bool STCP
        {
            get => stcp;
            set
            {
                if (stcp != value)
                {
                    stcp = value;
                    OnPropertyChanged();
                }
            }
        }

        bool client;
        public bool CLIENT
        {
            get => client;
            set
            {
                if (client != value)
                {
                    client = value;
                    OnPropertyChanged();
                }
            }
        }

        bool southAmerica;
        public bool SouthAmerica
        {
            get => southAmerica;
            set
            {
                if (southAmerica != value)
                {
                    southAmerica = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Targets the event's compiler-generated backing field, so serializers that honor
        /// NonSerialized skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets subclasses raise the event with prebuilt arguments; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a call from the Title setter
        /// raises the event with "Title".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }

}
