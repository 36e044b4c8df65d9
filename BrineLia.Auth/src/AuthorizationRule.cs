/*
 * Serializable record holding one grant-or-deny decision for an identity, operation and entity.
 */
using System;

namespace BrineLia.Auth
{
    [Serializable]
    public class AuthorizationRule
    {
        /// <summary>
        /// "*" applies when no rule names the identity exactly.
        /// </summary>
        public string Identity { get; set; }
        public string Operation { get; set; }
        public string Entity { get; set; }
        public bool AccessGranted { get; set; }
    }
}
