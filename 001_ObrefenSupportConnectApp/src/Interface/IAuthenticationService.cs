/*
 * Contract for signing in per country, turning a token into claims and claims into a User for a
 * given mechanism, saving and reading the logged-in user, signing off, clearing data and checking
 * the session.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Claims;
using Obrefen.Support.ConnectApp.Models;
using System;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IAuthenticationService
    {
        Task LogIn(string country, Action action);

        List<Claim> GetClaims(string token, AuthMechanism authMechanism);

        User GetUserDetails(List<Claim> claims, AuthMechanism authMechanism);

        User GetLoggedInUser();

        void SaveUserDetails(User user);

        Task LogOff();

        void ClearUserData();
        bool IsValidSession();
    }
}
