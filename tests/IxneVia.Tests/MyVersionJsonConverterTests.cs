/*
 * Checks that MyVersionJsonConverter maps Version properties to and from JSON strings. A four-part
 * string parses to the matching Version, null stays null in both directions, and the serialized
 * output repeats the input exactly. A non-numeric string such as "latest" must throw.
 */
using System;
using IxneVia.BL.Interfaces.Enums.Converters;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests
{
    public class MyVersionJsonConverterTests
    {
        private class AppStore
        {
            [JsonProperty("active_version"), JsonConverter(typeof(MyVersionJsonConverter))]
            public Version ActiveVersion { get; set; }

            [JsonProperty("last_working_version"), JsonConverter(typeof(MyVersionJsonConverter))]
            public Version LastWorkingVersion { get; set; }
        }

        [Fact]
        public void ReadsAndWritesAppstoreVersionStrings()
        {
            AppStore appStore = JsonConvert.DeserializeObject<AppStore>("{\"active_version\":\"1.2.30.4\",\"last_working_version\":null}");

            Assert.Equal(new Version(1, 2, 30, 4), appStore.ActiveVersion);
            Assert.Null(appStore.LastWorkingVersion);
            // The round trip must give back the same text, including the explicit null field.
            Assert.Equal("{\"active_version\":\"1.2.30.4\",\"last_working_version\":null}", JsonConvert.SerializeObject(appStore));
            Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<AppStore>("{\"active_version\":\"latest\"}"));
        }
    }
}
