/*
 * Carries a RelayCommand's SecurityKey to its Validation handlers and lets them stop the command
 * by setting Cancel.
 */
using System;

namespace Brinevex.Pos.Common
{
    public class ValidationRelayCommandEventArgs : EventArgs
    {
        private readonly string _secKey;

        /// <summary>
        /// Leaves SecurityKey null.
        /// </summary>
        public ValidationRelayCommandEventArgs()
        {
            
        }

        public ValidationRelayCommandEventArgs(string securityKey)
            :this()
        {
            _secKey = securityKey;
        }

        public bool Cancel { get; set; }


        public string SecurityKey
        {
            get { return _secKey; }
        }

    }
}
