/*
 * Tests BaseAuthenticationService through an empty subclass, feeding it JWTs built in memory. The
 * theory saves a user whose token expires in an hour or expired a minute ago, or saves none, and
 * expects a valid session only in the first case. The two facts decode one token per mechanism and
 * check which claim names GetClaims keeps and how GetUserDetails maps them onto User.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Obrefen.Support.ConnectApp.Models;
using Obrefen.Support.ConnectApp.Services.Authentication;
using Xunit;

namespace Obrefen.Support.ConnectApp.Tests
{
    public class AuthenticationClaimsTests
    {
        class ClaimsReader : BaseAuthenticationService
        {
        }

        /// <summary>
        /// Writes an unsigned JWT whose payload holds exactly the given claims; with ("exp", n) the
        /// token's only claim is its expiry.
        /// </summary>
        static string Token(params (string Type, string Value)[] claims) =>
            new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: Array.ConvertAll(claims, c => new Claim(c.Type, c.Value))));

        [Theory]
        [InlineData(3600, true)]
        [InlineData(-60, false)]
        [InlineData(null, false)]
        public void ASessionIsValidOnlyWithAStoredTokenThatHasNotExpired(int? secondsLeft, bool valid)
        {
            var reader = new ClaimsReader();
            // Cleared first so that a user saved by another case or test cannot make the no-token
            // case count as valid.
            reader.ClearUserInfo();
            if (secondsLeft != null)
            {
                reader.SaveUserDetails(new User
                {
                    Email = "ana@example.com",
                    GivenName = "Ana",
                    JwtToken = Token(("exp", DateTimeOffset.UtcNow.AddSeconds(secondsLeft.Value).ToUnixTimeSeconds().ToString()))
                });
            }

            Assert.Equal(valid, reader.IsValidSession());
        }

        [Fact]
        public void ForgeRockClaimsMakeTheUser()
        {
            var reader = new ClaimsReader();
            // Six claims go in and four must come out: email, firstname, lastname and
            // telephonenumber are kept, while given_name and sub are dropped.
            var token = Token(("email", "ana@example.com"), ("firstname", "Ana"), ("lastname", "Ruiz"), ("telephonenumber", "5551234567"),
                ("given_name", "NotForgeRock"), ("sub", "ignored"));

            var claims = reader.GetClaims(token, AuthMechanism.Forgerock);
            var user = reader.GetUserDetails(claims, AuthMechanism.Forgerock);

            Assert.Equal(4, claims.Count);
            Assert.Equal("ana@example.com", user.Email);
            Assert.Equal("Ana", user.GivenName);
            Assert.Equal("Ruiz", user.FamilyName);
            Assert.Equal("5551234567", user.PhoneNo);
            Assert.Null(user.PreferredLanguage);
        }

        [Fact]
        public void AzureB2CClaimsMakeTheUser()
        {
            var reader = new ClaimsReader();
            // Only email, given_name, family_name and preferredLanguage are kept, so the
            // ForgeRock-style firstname is dropped and PhoneNo stays null.
            var token = Token(("email", "jan@example.com"), ("given_name", "Jan"), ("family_name", "Smit"), ("preferredLanguage", "de-DE"),
                ("firstname", "NotB2C"), ("phonenumber", "not taken by GetClaims"));

            var claims = reader.GetClaims(token, AuthMechanism.AzureB2C);
            var user = reader.GetUserDetails(claims, AuthMechanism.AzureB2C);

            Assert.Equal(4, claims.Count);
            Assert.Equal("Jan", user.GivenName);
            Assert.Equal("Smit", user.FamilyName);
            Assert.Equal("de-DE", user.PreferredLanguage);
            Assert.Null(user.PhoneNo);
        }
    }
}
