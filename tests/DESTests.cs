/*
 * Checks the DES helpers: a round trip returns the text, a short key or non-base64 input gives an
 * empty string, and GetGuidKeys builds a dated token.
 */
using System;
using Xunit;

namespace ElevatorApiEx.Tests
{
    public class DESTests
    {
        [Fact]
        public void EncryptDES_then_DecryptDES_gives_the_text_back()
        {
            string secret = DES.EncryptDES("电梯 maintenance", "k3y-8chr");
            Assert.NotEqual("电梯 maintenance", secret);
            Assert.Equal("电梯 maintenance", DES.DecryptDES(secret, "k3y-8chr"));
        }

        [Fact]
        public void DES_answers_empty_for_a_bad_key_or_input()
        {
            // A five-character key fails where the eight-character key above works.
            Assert.Equal("", DES.EncryptDES("text", "short"));
            Assert.Equal("", DES.DecryptDES("not base64!", "k3y-8chr"));
        }

        [Fact]
        public void GetGuidKeys_token_holds_an_id_and_the_date_a_week_ahead()
        {
            string token = DES.GetGuidKeys(DES.GetGuidKeys());
            // Eight hex digits, then the date seven days from now, then a space.
            Assert.Matches("^[0-9a-f]{8}" + DateTime.Now.AddDays(7).ToString("yyyy-MM-dd") + " ", token);
        }
    }
}
