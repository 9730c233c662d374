/*
 * Holds the login identity for web API calls. Init stores the email and optional password, sets
 * AuthByCoockie when the password is empty, and precomputes a Basic auth header. Reset clears
 * every field.
 */
using System;
using Fiberizer.Common;
using Brasazo.OtdrDataFormat.SorSerialization;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class WebApiClientCredentials
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool AuthByCoockie { get; set; }
        public string BasicAuthHeader { get; private set; }

        public void Init(string email, string password = null)
        {
            Email = email;
            Password = password;
            // With no password, AuthByCoockie is set, yet the header is still built from the email
            // and an empty password.
            AuthByCoockie = Password.IsNullOrEmpty();
            BasicAuthHeader = GetBasicAuthHeader();
        }

        public void Reset()
        {
            Email = null;
            Password = null;
            AuthByCoockie = false;
            BasicAuthHeader = null;
        }

        /// <summary>
        /// Encodes "email:password" as UTF-8 Base64 behind "Basic "; for "a:b" the result is "Basic
        /// YTpi".
        /// </summary>
        private string GetBasicAuthHeader()
        {
            var credentials = "{0}:{1}".FormatWith(Email, Password);
            var credPlusKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            return "Basic {0}".FormatWith(credPlusKey);
        }
    }
}
