/*
 * Carries a login failure callback and a success flag that starts true and turns false once
 * OnLoginFail runs; the parameterless overload reports the connection-lost resource message.
 */
using System;
using Peak.Tools;

namespace Obberio
{
    public class LoginEventArgs : EventArgs
    {
        public LoginEventArgs(Action<string> loginFail)
        {
            LoginFail = loginFail;
            IsSuccessful = true;
        }

        public Action<string> LoginFail { get; }
        public bool IsSuccessful { get; set; }

        public void OnLoginFail()
        {
            OnLoginFail(Obberio.Properties.Resources.ConnectionLost);
        }

        public void OnLoginFail(string errorMessage)
        {
            IsSuccessful = false;
            LoginFail.Execute(errorMessage);
        }
    }
}
