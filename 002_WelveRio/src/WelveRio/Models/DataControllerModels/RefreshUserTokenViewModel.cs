/*
 * Token refresh response with the token and its type, the lifetime as an integer ExpiresIn and a
 * double ExpiresTick, and issue and expiry times.
 */
using System;

namespace WelveRio.Models.DataControllerModels
{
    public class RefreshUserTokenViewModel
    {
        public string Token { get; set; }
        public string TokenType { get; set; }
        public int ExpiresIn { get; set; }
        public double ExpiresTick { get; set; }
        public DateTime Issued { get; set; }
        public DateTime Expires { get; set; }
    }
}
