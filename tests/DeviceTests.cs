using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Windows_C_Form;
using Xunit;

namespace Ascent.Tests
{
    public unsafe class DeviceTests
    {
        public DeviceTests()
        {
            DeviceStandIn.Clear();
            DeviceStandIn.PointProgramAtIt();
        }

        static cJSON* Parse(string json)
        {
            // A NUL byte is appended because the parser reads a C string; fixed pins the bytes so
            // they cannot move during the call.
            fixed (byte* text = Encoding.UTF8.GetBytes(json + "\0"))
            {
                return Module1.cJSON_Parse((sbyte*)text);
            }
        }

        static cJSON* Get(cJSON* item, string key)
        {
            fixed (byte* k = Encoding.UTF8.GetBytes(key + "\0"))
            {
                return Module1.cJSON_GetObjectItem(item, (sbyte*)k);
            }
        }

        static string Utf8(sbyte* text)
        {
            // Bytes are counted up to the terminating NUL, then exactly that many are decoded as
            // UTF-8.
            int length = 0;
            while (text[length] != 0)
                length++;
            return new string(text, 0, length, Encoding.UTF8);
        }

        [Fact]
        public void JsonIsParsedReadAndPrinted()
        {
            // The text covers escaped quotes and backslashes, a surrogate pair that must become
            // one code point, an exponent, true, null and nested empty containers.
            cJSON* root = Parse(" {\"Name\": \"a\\\"b\\\\c\\n\\u00e9\\ud83d\\ude00\", \"list\": [1, -12.5e2, true, null, {\"x\": []}],\n \"nested\": {\"n\": 0.25, \"s\": \"\"}}");

            // Keys match whatever their case.
            Assert.Equal("a\"b\\c\n\u00e9\U0001F600", Utf8(Get(root, "name")->valuestring));
            cJSON* list = Get(root, "LIST");
            Assert.Equal(5, Module1.cJSON_GetArraySize(list));
            // -12.5e2 is -1250, which appears both as a double and as an integer.
            Assert.Equal(-1250, Module1.cJSON_GetArrayItem(list, 1)->valuedouble);
            Assert.Equal(-1250, Module1.cJSON_GetArrayItem(list, 1)->valueint);
            Assert.Equal(Module1.cJSON_True, Module1.cJSON_GetArrayItem(list, 2)->type);
            Assert.Equal(Module1.cJSON_NULL, Module1.cJSON_GetArrayItem(list, 3)->type);
            // The list has five items, indices 0 to 4, so index 5 gives null.
            Assert.True(Module1.cJSON_GetArrayItem(list, 5) == null);
            Assert.Equal(0, Module1.cJSON_GetArraySize(Get(Module1.cJSON_GetArrayItem(list, 4), "x")));
            Assert.Equal(0.25, Get(Get(root, "nested"), "n")->valuedouble);
            Assert.True(Get(root, "missing") == null);

            Assert.Equal("{\n\t\"Name\":\t\"a\\\"b\\\\c\\n\u00e9\U0001F600\",\n\t\"list\":\t[1, -1250, true, null, {\n\t\t\t\"x\":\t[]\n\t\t}],\n\t\"nested\":\t{\n\t\t\"n\":\t0.25,\n\t\t\"s\":\t\"\"\n\t}\n}",
                Utf8(Module1.cJSON_Print(root)));
            Assert.Equal("[1,-1250,true,null,{\"x\":[]}]", Utf8(Module1.cJSON_PrintUnformatted(list)));
            Module1.cJSON_Delete(root);
        }

        [Theory]
        [InlineData("")]
        // The text ends after "[1,"; what lies beyond its end is not read.
        [InlineData("[1,\0 2]")]
        [InlineData("{\"a\" 1}")]
        [InlineData("{\"a\": \"unterminated}")]
        [InlineData("[\"\\u12\"]")]
        [InlineData("nope")]
        public void TextThatIsNotJsonParsesToNull(string json)
        {
            Assert.True(Parse(json) == null);
        }

        [Fact]
        public void RepliesWithAnErrorAndNoReplyGiveAnError()
        {
            using (new DeviceStandIn())
            {
                // A result of 0 means the device answered. The firmware value 1060 is shown by the
                // main window as "1.060".
                Assert.Equal(0, Module1.getDeviceInfo());
                Assert.Equal((2, 1060), (Module1.HWVER, Module1.FWVER));

                // Nothing is stored on the device yet.
                Module1.sendAirspacesRead(Path.GetTempFileName(), 0);
                Module1.getResponseData();
                // An error response of 1 means that no airspaces are stored yet.
                Assert.Equal(1, Module1.getErrorResponse());
            }

            Module1.sendAirspacesRead(Path.GetTempFileName(), 0);
            Module1.getResponseData();
            Assert.NotEqual(0, Module1.getErrorResponse());
            Assert.NotEqual(0, Module1.getDeviceInfo());
        }
    }

    public class MainWindowTests
    {
        [Fact]
        public void MainWindowShowsTheDeviceAndThatItIsGone()
        {
            DeviceStandIn.PointProgramAtIt();
            var device = new DeviceStandIn();
            try
            {
                Ui.Run(() =>
                {
                    using (var form = new Form1())
                    {
                        // The label changes only once the window has noticed the device, so each
                        // state is awaited rather than checked at once.
                        const string connected = "Device connected: hardware version 2, firmware version 1.060";
                        form.Show();
                        Ui.WaitFor(() => Ui.Text(form, "lblDeviceStatus") == connected, "the device's versions");
                        device.Dispose();
                        Ui.WaitFor(() => Ui.Text(form, "lblDeviceStatus") == "No device connected", "no device");
                        device = new DeviceStandIn();
                        Ui.WaitFor(() => Ui.Text(form, "lblDeviceStatus") == connected, "the device again");
                        form.Close();
                    }
                });
            }
            finally
            {
                device.Dispose();
            }
        }
    }
}
