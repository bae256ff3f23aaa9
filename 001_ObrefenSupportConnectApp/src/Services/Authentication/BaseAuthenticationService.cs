/*
 * Turns a signed-in user's JWT into a User profile and keeps that profile in the device
 * preferences under the user-level settings container. GetClaims filters the token's claims,
 * GetUserDetails maps the filtered claims onto a User, and SaveUserDetails stores the result under
 * fixed keys. GetLoggedInUser reads those same keys back, IsValidSession checks the stored token's
 * expiry, and ClearUserInfo empties the container. The claim names depend on the AuthMechanism, so
 * both mapping steps must be given the same mechanism.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Obrefen.Support.ConnectApp.Models;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Obrefen.Support.ConnectApp.Services.Authentication
{
    public abstract class BaseAuthenticationService
    {
        /// <summary>
        /// An expression-bodied property, so every read builds a new dictionary, and changes made
        /// by a caller never reach later reads.
        /// </summary>
        public static Dictionary<string, string> B2CCountriesDictionary => new Dictionary<string, string>
        {
            { "AND", "Andorra"},    {"AUT", "Austria"},    {"BEL", "Belgium"}, {"CZE", "Czech Republic(Ceskä Republika)"}, {"DNK", "Denmark"},
            { "FRO", "Faroe Islands"},  {"FIN", "Finland"},    {"FRA", "France"},  {"DEU", "Germany(Deutschland)"},    {"GRC", "Greece"},  {"GRL", "Greenland"},
            { "GGY", "Guernsey"},   {"HUN", "Hungary(Magyarorszäg)"}, {"ISL", "Iceland"}, {"ITA", "Italy(ltalia)"},  {"JEY", "Jersey"},   {"LIE", "Lichtenstein"},
            { "LUX", "Luxembourg"}, {"MCO", "Monaco"}, {"NLD", "Netherlands(Nederland)"},{"NOR", "NorWay"},   {"POL", "Poland(Polska)"}, {"PRT", "Portugal"},
            { "SMR", "San Marino"}, {"SVK", "Slovakia"},   {"SVN", "Slovenia"},    {"ESP", "Spain(Espafia)"},   {"SWE", "Sweden"},  {"CHE", "Switzerland"},
            { "GBR", "United Kingdom"}, { "IRL", "Ireland"}
	    };

        private static Dictionary<string, string> SupportedLanuage = new Dictionary<string, string>
        {
            {"fr-FR", "Français" },
            { "de-DE","Deutsch" },
            { "en-US","English" },
            { "it-IT","Italiano" },
            { "es-ES","Español"},
            { "pt-PT","Português"}
        };


        protected Account account = new Account();
        
        /// <summary>
        /// Static, so one value is shared by every instance of every derived service.
        /// </summary>
        protected static Action Navigate = null;

        /// <summary>
        /// Keeps only the claims whose type exactly matches one of the names below; the comparison
        /// is case-sensitive. If a matching type appears more than once, every occurrence is kept
        /// in token order.
        /// </summary>
        public List<Claim> GetClaims(string token, AuthMechanism authMechanism)
        {
            var result = new List<Claim>();
            // Only parses the token; nothing here checks its signature or lifetime.
            var jwtToken = new JwtSecurityToken(token);

            string claim_Email = "email";
            // AzureB2C uses the standard given_name and family_name claims, while every other
            // mechanism uses firstname and lastname.
            string claim_FirstName = authMechanism == AuthMechanism.AzureB2C ? "given_name" : "firstname";
            string claim_LastName = authMechanism == AuthMechanism.AzureB2C ? "family_name" : "lastname";
            string claim_PreferredLan = "preferredLanguage";
            string claim_telephoneno = "telephonenumber";

            foreach (var claim in jwtToken.Claims)
            {
                if (claim.Type == claim_Email)
                {
                    result.Add(claim);
                }
                if (claim.Type == claim_FirstName)
                {
                    result.Add(claim);
                }
                if (claim.Type == claim_LastName)
                {
                    result.Add(claim);
                }

                if (claim.Type == claim_PreferredLan)
                {
                    result.Add(claim);
                }
                if (claim.Type == claim_telephoneno)
                {
                    result.Add(claim);
                }
            }

            return result;
        }

        /// <summary>
        /// Each field is set from the first claim of its type that Find returns, so later
        /// duplicates are ignored. Fields with no matching claim keep whatever the new User holds
        /// by default.
        /// </summary>
        public User GetUserDetails(List<Claim> claims, AuthMechanism authMechanism)
        {
            var user = new User();
            string claim_Email = "email";
            string claim_FirstName = authMechanism == AuthMechanism.AzureB2C ? "given_name" : "firstname";
            string claim_LastName = authMechanism == AuthMechanism.AzureB2C ? "family_name" : "lastname";
            // For mechanisms other than AzureB2C the name is empty, so the lookup only matches a
            // claim whose type is the empty string.
            string claim_PreferredLan = authMechanism == AuthMechanism.AzureB2C ? "preferredLanguage" : "";
            // Forgerock reads telephonenumber; every other mechanism, AzureB2C included, reads
            // phonenumber.
            string claim_telephoneno = authMechanism == AuthMechanism.Forgerock ? "telephonenumber" : "phonenumber";
            var returnedClaim = claims.Find(x => x.Type == claim_Email);

            if (returnedClaim != null)
            {
                user.Email = returnedClaim.Value;
            }

            returnedClaim = claims.Find(x => x.Type == claim_FirstName);
            if (returnedClaim != null)
            {
                user.GivenName = returnedClaim.Value;
            }

            returnedClaim = claims.Find(x => x.Type == claim_LastName);
            if (returnedClaim != null)
            {
                user.FamilyName = returnedClaim.Value;
            }


            returnedClaim = claims.Find(x => x.Type == claim_PreferredLan);
            if (returnedClaim != null)
            {
                user.PreferredLanguage = returnedClaim.Value;
            }


            returnedClaim = claims.Find(x => x.Type == claim_telephoneno);
            if (returnedClaim != null)
            {
                user.PhoneNo = returnedClaim.Value;
            }

            return user;
        }

        /// <summary>
        /// Preferences.Get returns string.Empty for a missing key, so a user who never signed in
        /// still gets a non-null User with empty fields. The result is null only when reading
        /// preferences throws.
        /// </summary>
        public User GetLoggedInUser()
        {
            User user = new User();
            try
            {
                user.Email = Xamarin.Essentials.Preferences.Get("Email", string.Empty, Constants.UserLevelSettings);
                user.GivenName = Xamarin.Essentials.Preferences.Get("GivenName", string.Empty, Constants.UserLevelSettings);
                user.FamilyName = Xamarin.Essentials.Preferences.Get("FamilyName", string.Empty, Constants.UserLevelSettings);
                user.PreferredLanguage = Xamarin.Essentials.Preferences.Get("PreferredLanguage", string.Empty, Constants.UserLevelSettings);
                user.PhoneNo = Xamarin.Essentials.Preferences.Get("PhoneNo", string.Empty, Constants.UserLevelSettings);
                user.JwtToken = Xamarin.Essentials.Preferences.Get("JwtToken", string.Empty, Constants.UserLevelSettings);
            }
            catch
            {
                user = null;
            }

            return user;
        }

        /// <summary>
        /// Uses the same six keys that GetLoggedInUser reads. A null phone number, language or
        /// token is stored as an empty string, while Email and the two name fields are passed
        /// through unchanged.
        /// </summary>
        public void SaveUserDetails(User user)
        {
            Xamarin.Essentials.Preferences.Set("Email", user.Email, Constants.UserLevelSettings);
            Xamarin.Essentials.Preferences.Set("GivenName", user.GivenName, Constants.UserLevelSettings);
            Xamarin.Essentials.Preferences.Set("FamilyName", user.FamilyName, Constants.UserLevelSettings);
            Xamarin.Essentials.Preferences.Set("PhoneNo", !string.IsNullOrEmpty(user.PhoneNo) ? user.PhoneNo : "", Constants.UserLevelSettings);
            Xamarin.Essentials.Preferences.Set("PreferredLanguage", user.PreferredLanguage ?? "", Constants.UserLevelSettings);
            Xamarin.Essentials.Preferences.Set("JwtToken", user.JwtToken ?? "", Constants.UserLevelSettings);
        }

        public void ClearUserInfo()
        {
            // Clears the whole UserLevelSettings container, including any other keys stored there,
            // not just the six user keys.
            Xamarin.Essentials.Preferences.Clear(Constants.UserLevelSettings);
        }

        /// <summary>
        /// Returns true only when a stored user has a non-empty email and the stored token carries
        /// an exp claim that is still in the future. The result is false when there is no exp
        /// claim.
        /// </summary>
        public bool IsValidSession()
        {
            var valid = false;
            var user = GetLoggedInUser();
            if (user != null && !string.IsNullOrEmpty(user.Email))
            {
                var jwtToken = new JwtSecurityToken(user.JwtToken);

                foreach (var claim in jwtToken.Claims)
                {
                    // exp counts seconds since the Unix epoch in UTC. For example, an exp of 60
                    // resolves to one minute after the epoch, which is already past, so the result
                    // is false. If the token holds more than one exp claim, the last one decides.
                    if (claim.Type == "exp")
                        valid = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(double.Parse(claim.Value)) > DateTime.UtcNow;
                }
            }
            return valid;
        }

    }
}
