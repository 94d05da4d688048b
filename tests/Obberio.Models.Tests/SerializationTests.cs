using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obberio.Models.Conditions;
using Obberio.Models.EditorElements;
using Obberio.Models.Planification;
using Obberio.Models.VisualElements;
using Peak.Tools.Serialization;

namespace Obberio.Models.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void FormModel_RoundTripsAsStoredInCouchDb()
        {
            var form = new FormModel { Id = "1-abc", Repeat = new Daily(new[] { DayOfWeek.Monday }) };
            var numeric = new Numeric();
            numeric.ValidationRules.Add(new Greater { Value = 2 });
            form.VisualElements.Add(new VisualField { Id = "f1", Caption = "Count", EditorElement = numeric });
            var rowId = Guid.NewGuid();
            var changed = new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5));
            form.Changes[new Target("t;1", rowId, "c#1")] = changed;

            var json = PeakSerializer.Serialize(form);
            var read = PeakSerializer.Deserialize<FormModel>(json);

            Assert.Contains("\"$type\":\"Obberio.Models.Planification.Daily, Obberio.Models\"", json);
            Assert.Contains("\"t#;1;" + rowId, json);
            Assert.Equal(form.Repeat, read.Repeat);
            var field = Assert.IsType<VisualField>(read.VisualElements.Values.Single());
            Assert.IsType<Greater>(Assert.IsType<Numeric>(field.EditorElement).ValidationRules.Values.Single());
            Assert.Equal(changed, read.Changes[new Target("t;1", rowId, "c#1")]);
        }

        [Fact]
        public void Permissions_ReadWithInvertedDefaultsAndUnknownPropertiesKept()
        {
            var json = "{\"UserModelVersion\":18,\"Permissions\":{\"RoleId\":\"" + Guid.Empty + "\",\"CanCreateDocuments\":false,\"CanDeleteRows\":true,\"UserTags\":[\"north\"],\"FuturePermission\":true}}";

            var user = JsonConvert.DeserializeObject<User>(json);

            Assert.False(user.Permissions[UserPermissions.CanCreateDocuments]);
            Assert.True(user.Permissions[UserPermissions.CanLinkDocuments]);
            Assert.True(user.Permissions[UserPermissions.CanDeleteRows]);
            Assert.False(user.Permissions[UserPermissions.CanAccessRecords]);
            Assert.Equal(new[] { "north" }, user.Permissions.UserTags);
            var written = JObject.Parse(JsonConvert.SerializeObject(user))["Permissions"];
            Assert.True(written["FuturePermission"].Value<bool>());
            Assert.False(written["CanCreateDocuments"].Value<bool>());
        }

        [Fact]
        public void Permissions_OlderUserModelsOmitNewerFlags()
        {
            var user = new User(BriveviaRoles.Admin) { UserModelVersion = 17 };
            var old = JObject.Parse(JsonConvert.SerializeObject(user))["Permissions"];
            user.UserModelVersion = 18;
            var current = JObject.Parse(JsonConvert.SerializeObject(user))["Permissions"];

            Assert.Null(old["CanSeeActionDetails"]);
            Assert.True(current["CanSeeActionDetails"].Value<bool>());

            var minimized = JObject.Parse(PeakSerializer.Serialize(new User(BriveviaRoles.Limited)))["Permissions"];
            Assert.True(minimized["CanCreateDocuments"] != null && !minimized["CanCreateDocuments"].Value<bool>());
            Assert.Null(minimized["CanDeleteRows"]);
        }

        [Fact]
        public void Signature_StrokesRoundTripRounded()
        {
            var user = new User
            {
                Signature = new User.SignatureModel
                {
                    Size = new SizeF(10.123456f, 5f),
                    Lines = new List<List<PointF>> { new() { new PointF(1.234567f, 2f), new PointF(3f, 4f) }, new() }
                }
            };

            var read = PeakSerializer.Deserialize<User>(PeakSerializer.Serialize(user));

            Assert.Equal(new[] { 2, 0 }, read.Signature.Lines.Select(l => l.Count));
            Assert.Equal(new PointF(1.2346f, 2f), read.Signature.Lines[0][0]);
            Assert.Equal(10.1235f, read.Signature.Size.Width);
        }

        [Fact]
        public void Criterias_RejectEmptyNamesAndTags()
        {
            foreach (var json in new[] { "{\"Names\":[\"a\",\" \"]}", "{\"Tags\":[\"\"]}" })
            {
                var error = Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<Criteria.Criterias>(json));
                Assert.IsType<JsonSerializationException>(error.InnerException);
            }
            Assert.Equal(new[] { "a" }, JsonConvert.DeserializeObject<Criteria.Criterias>("{\"Names\":[\"a\"]}").Names);
        }
    }
}
