using DrariRia;
using Xunit;

namespace HM.Tests
{
    public class HObtainingRegistrationTests
    {
        [Fact]
        public void EnCodeAndDeCode_GiveTheValuesWorkedOutByHand()
        {
            HObtainingRegistration registration = new HObtainingRegistration();

            // "AB12": even then odd characters "A1B2", reversed "2B1A", each +16
            Assert.Equal("BRAQ", registration.EnCode("AB12"));
            // "BRAQ": each -16 "2B1A", reversed "A1B2", each +24
            Assert.Equal("YIZJ", registration.DeCode("BRAQ"));
            // "CEF": "CFE" reversed "EFC", +16 "UVS"; back: "EFC" reversed "CFE", +24 "[^]", marked as "$!&"
            Assert.Equal("UVS", registration.EnCode("CEF"));
            Assert.Equal("$!&", registration.DeCode("UVS"));
        }

        [Fact]
        public void DeCodeOfEnCode_IsTheRegistrationCodeOfTheHardwareString()
        {
            HObtainingRegistration registration = new HObtainingRegistration();

            // Under Mono, WMI gives no hardware IDs: the machine code is built from "".
            string code = registration.ObtainingRegistrate();

            // Serialnumber holds the encoded machine string, and the registration code is the
            // decoding of that string.
            Assert.Equal(registration.EnCode(""), registration.Serialnumber);
            Assert.Equal(registration.DeCode(registration.EnCode("")), code);
            // DeCode(EnCode(x)) is not x: "CEF" comes back as "$!&", as worked out above.
            Assert.Equal("$!&", registration.DeCode(registration.EnCode("CEF")));
        }
    }
}
