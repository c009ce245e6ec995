/*
 * Binds an element that stores a password to a handler that reads and writes it and records
 * whether it should be changed. A sentinel string stands for a cleared password. ResetPassword
 * stores it, HasPassword treats it like a null or empty value, and GetPasswordToSave then returns
 * null. Only ChangePassword is part of the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console
{
    [DataContract (Namespace = "http://www.evneno.com")]
    public class PasswordHandler
    {
        public const string EmptyPasswordString = "\a";

        /// <summary>
        /// The given handler is kept when it already wraps this exact element object. With no
        /// handler, a new one is made. Otherwise a new one carries over ChangePassword, but
        /// Required is not carried over and becomes false.
        /// </summary>
        public static PasswordHandler SetValue (IElementWithPassword elementWithPassword, PasswordHandler passwordHandler)
        {
            if (passwordHandler == null)
            {
                return new PasswordHandler(elementWithPassword);
            }
            if (!ReferenceEquals(passwordHandler.ElementWithPassword, elementWithPassword))
            {
                return new PasswordHandler(elementWithPassword, passwordHandler);
            }
            return passwordHandler;
        }

        public PasswordHandler (IElementWithPassword elementWithPassword, PasswordHandler original = null, bool required = false)
        {
            if (elementWithPassword == null)
                throw new ArgumentNullException("elementWithPassword");
            ElementWithPassword = elementWithPassword;
            Required = required;
            if (original != null)
                ChangePassword = original.ChangePassword;
        }

        public bool Required { get; private set; }

        public IElementWithPassword ElementWithPassword { get; private set; }

        public string Password
        {
            get { return ElementWithPassword.Password; }
            private set { ElementWithPassword.Password = value; }
        }

        [DataMember]
        public bool ChangePassword { get; set; }

        public void ResetPassword ()
        {
            Password = EmptyPasswordString;
        }

        public bool HasPassword
        {
            get { return !StringUtility.IsNullOrEmpty(Password) && Password != EmptyPasswordString; }
        }

        /// <summary>
        /// For example, after ResetPassword this returns null rather than the sentinel.
        /// </summary>
        public string GetPasswordToSave ()
        {
            if (!HasPassword)
                return null;
            return Password;
        }
    }
}
