using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sage.DALRONO.InProductMessaging.Core.Filters;
using Sage.DALRONO.InProductMessaging.Core.Interfaces;
using Sage.DALRONO.InProductMessaging.Core.Objects;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The host's parameters, as the accounts program answers them.
    /// </summary>
    public class TestInterop : IInProductMessagingInterop
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public int Unread = -1;
        public int Total = -1;

        public TestInterop(params string[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2)
            {
                Values[pairs[i]] = pairs[i + 1];
            }
        }

        public string GetParameter(string parameterName)
        {
            string value;
            return Values.TryGetValue(parameterName, out value) ? value : string.Empty;
        }

        public void MessagesUpdated(int unreadCount, int totalCount)
        {
            Unread = unreadCount;
            Total = totalCount;
        }

        public void ManualUpdate()
        {
        }

        public void ForceUpdate()
        {
        }
    }

    public class MessagingCoreTests
    {
        public const string Feed = @"<?xml version=""1.0""?>
<LiveObjectList xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Objects>
    <LiveObject>
      <ID>11111111-1111-1111-1111-111111111111</ID><Subject>For accountants</Subject><HTML>&lt;b&gt;Hi&lt;/b&gt;</HTML><Type>ALERT</Type>
      <Filter xsi:type=""AndFilter""><Children>
        <Filter xsi:type=""ParameterFilter""><AttributeName>Role</AttributeName><Comparison>EXACTMATCH</Comparison><Value>Accountant</Value></Filter>
        <Filter xsi:type=""VersionFilter""><AttributeName>Program Version</AttributeName><Value>27.0</Value><Operator>&gt;=</Operator></Filter>
        <Filter xsi:type=""NotFilter""><Children><Filter xsi:type=""BooleanFilter""><AttributeName>Trial</AttributeName><Value>true</Value></Filter></Children></Filter>
      </Children></Filter>
    </LiveObject>
    <LiveObject xsi:type=""CallBack"">
      <ID>22222222-2222-2222-2222-222222222222</ID><Subject>Call us</Subject><HTML>x</HTML><Type>SUPPORTNEWS</Type>
      <Filter xsi:type=""OrFilter""><Children>
        <Filter xsi:type=""NumericFilter""><AttributeName>Users</AttributeName><Value>5</Value><Operator>&gt;</Operator></Filter>
        <Filter xsi:type=""DateFilter""><AttributeName>Renewal</AttributeName><Value>2026-01-01</Value><Operator>before</Operator></Filter>
        <Filter xsi:type=""CurrentDateFilter""><AttributeName>Today</AttributeName><Value>2099-01-01</Value><Operator>from</Operator></Filter>
      </Children></Filter>
      <Title>Call back</Title>
    </LiveObject>
    <LiveObject xsi:type=""EstimatedWaitTime"">
      <ID>33333333-3333-3333-3333-333333333333</ID><Subject>Wait</Subject><HTML>y</HTML><Type>NEXT</Type><WaitTime>5 minutes</WaitTime>
    </LiveObject>
  </Objects>
</LiveObjectList>";

        private static LiveObject Message(string id, MessageType type, bool read = false)
        {
            return new LiveObject { ID = new Guid(id.PadLeft(32, '0')), Subject = id, HTML = id, Type = type, Read = read };
        }

        private static LiveObjectRepository Loaded(string file = "unused.xml")
        {
            LiveObjectRepository repository = new LiveObjectRepository(file);
            repository.LoadXMLFeedString(Feed, true);
            return repository;
        }

        [Theory]
        [InlineData(ParameterFilter.COMPARISONS.EXACTMATCH, "Sage", "sage", true)]
        [InlineData(ParameterFilter.COMPARISONS.EXACTMATCH, "Sage", "sag", false)]
        [InlineData(ParameterFilter.COMPARISONS.CONTAINS, "50", "Sage 50", true)]
        [InlineData(ParameterFilter.COMPARISONS.CONTAINS, "Sage 50", "", false)]
        [InlineData(ParameterFilter.COMPARISONS.DOESNOTCONTAIN, "200", "Sage 50", true)]
        [InlineData(ParameterFilter.COMPARISONS.DOESNOTCONTAIN, "50", "Sage 50", false)]
        [InlineData(ParameterFilter.COMPARISONS.ISNOT, "Sage", "Other", true)]
        [InlineData(ParameterFilter.COMPARISONS.ISNOT, "Sage", "SAGE", false)]
        public void ParameterFilterComparisons(ParameterFilter.COMPARISONS comparison, string value, string parameter, bool expected)
        {
            ParameterFilter filter = new ParameterFilter { AttributeName = "P", Comparison = comparison, Value = value };
            Assert.Equal(expected, filter.Match(new TestInterop("P", parameter)));
        }

        [Theory]
        [InlineData("true", "True", true)]
        [InlineData("true", "no", false)]
        [InlineData("false", "", true)]
        [InlineData("maybe", "false", true)]
        public void BooleanFilterCompares(string value, string parameter, bool expected)
        {
            Assert.Equal(expected, new BooleanFilter { AttributeName = "B", Value = value }.Match(new TestInterop("B", parameter)));
        }

        [Theory]
        [InlineData(">", "5", "6", true)]
        [InlineData(">", "5", "5", false)]
        [InlineData(">=", "5", "5", true)]
        [InlineData("<", "5", "4", true)]
        [InlineData("<=", "5", "6", false)]
        [InlineData("!=", "5", "6", true)]
        [InlineData("=", "5", "5.0", true)]
        [InlineData("=", "5", "x", false)]
        [InlineData(">", "x", "1", true)]
        public void NumericFilterOperators(string op, string value, string parameter, bool expected)
        {
            NumericFilter filter = new NumericFilter { AttributeName = "N", Operator = op, Value = value };
            Assert.Equal(expected, filter.Match(new TestInterop("N", parameter)));
        }

        [Theory]
        [InlineData("ever", "", "2026-05-01", true)]
        [InlineData("ever", "", "", false)]
        [InlineData("never", "", "", true)]
        [InlineData("never", "", "2026-05-01", false)]
        [InlineData("after", "2026-05-01", "2026-05-02", true)]
        [InlineData("from", "2026-05-01", "2026-05-01", true)]
        [InlineData("before", "2026-05-01", "2026-05-01", false)]
        [InlineData("to", "2026-05-01", "2026-05-01", true)]
        [InlineData("is", "2026-05-01", "2026-05-01", true)]
        [InlineData("is not", "2026-05-01", "2026-05-01", false)]
        [InlineData("to", "", "", true)]
        [InlineData("after", "not a date", "2026-05-01", true)]
        [InlineData("after", "2026-05-01", "", false)]
        public void DateFilterOperators(string op, string value, string parameter, bool expected)
        {
            DateFilter filter = new DateFilter { AttributeName = "D", Operator = op, Value = value };
            Assert.Equal(expected, filter.Match(new TestInterop("D", parameter)));
        }

        [Fact]
        public void CurrentDateFilterComparesToday()
        {
            TestInterop none = new TestInterop();
            Assert.True(new CurrentDateFilter { Value = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") }.Match(none));
            Assert.False(new CurrentDateFilter { Value = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") }.Match(none));
            Assert.True(new CurrentDateFilter { Operator = "to", Value = DateTime.Today.ToString("yyyy-MM-dd") }.Match(none));
        }

        [Theory]
        [InlineData(">", "27.0", "27.1", true)]
        [InlineData(">=", "27.0", "26.9", false)]
        [InlineData("<", "27.0", "26.9", true)]
        [InlineData("<=", "27.0", "27.0", true)]
        [InlineData("<>", "27.0", "27.0", false)]
        [InlineData("=", "27.0", "27.0", true)]
        [InlineData("=", "27.0", "v27", false)]
        public void VersionFilterOperators(string op, string value, string parameter, bool expected)
        {
            VersionFilter filter = new VersionFilter { AttributeName = "V", Operator = op, Value = value };
            Assert.Equal(expected, filter.Match(new TestInterop("V", parameter)));
        }

        [Fact]
        public void GroupFiltersCombineAndWriteTheirText()
        {
            ParameterFilter role = new ParameterFilter { AttributeName = "Role", Comparison = ParameterFilter.COMPARISONS.EXACTMATCH, Value = "A" };
            NumericFilter users = new NumericFilter { AttributeName = "Users", Operator = ">", Value = "5" };
            AndFilter and = new AndFilter { Children = { role, users } };
            OrFilter or = new OrFilter { Children = { role, users } };
            NotFilter not = new NotFilter { Children = { users } };
            TestInterop p = new TestInterop("Role", "A", "Users", "3");
            Assert.False(and.Match(p));
            Assert.True(or.Match(p));
            Assert.True(not.Match(p));
            Assert.False(new OrFilter().Match(p));
            Assert.True(new AndFilter().Match(p));

            Assert.Equal("Role is exactly A", role.ToString());
            Assert.Equal("\"Users\" > \"5\"", users.ToString(true));
            Assert.Equal("AND", and.ToString(true));
            StringBuilder sb = new StringBuilder();
            and.FilterString(sb, true);
            Assert.Equal("(\"Role\" is exactly \"A\" AND \"Users\" > \"5\" )", sb.ToString());
            sb.Clear();
            new OrFilter { Children = { and, not } }.FilterString(sb, true);
            Assert.Equal("((\"Role\" is exactly \"A\" AND \"Users\" > \"5\" ) OR NOT (\"Users\" > \"5\") )", sb.ToString());
            Assert.Equal("((Role is exactly A AND Users > 5 ) OR NOT (Users > 5) )",
                new LiveObject { Filter = new OrFilter { Children = { and, not } } }.FilterExpression);
            Assert.Equal("Users > 5", new LiveObject { Filter = users }.FilterExpression);
            Assert.Equal(string.Empty, new LiveObject().FilterExpression);
        }

        [Fact]
        public void FeedLoadsEveryKindAndMergesFlagsById()
        {
            LiveObjectRepository repository = new LiveObjectRepository("unused.xml");
            LiveObject saved = Message("9", MessageType.SAGENEWS);
            saved.Saved = true;
            LiveObject dropped = Message("8", MessageType.SAGENEWS);
            LiveObject known = Message("33333333333333333333333333333333", MessageType.NEXT, true);
            known.Deleted = true;
            repository.Add(saved);
            repository.Add(dropped);
            repository.Add(known);

            repository.LoadXMLFeedString(Feed.Replace("<HTML>y</HTML>", "<HTML>café</HTML>"), true);

            List<LiveObject> all = repository.AllLiveObjects.ToList();
            Assert.Equal("café", all[2].HTML);
            Assert.Equal(new[] { "For accountants", "Call us", "Wait", "9" }, all.Select(o => o.Subject));
            Assert.IsType<CallBack>(all[1]);
            Assert.Equal("Call back", ((CallBack)all[1]).Title);
            Assert.Equal("5 minutes", ((EstimatedWaitTime)all[2]).WaitTime);
            Assert.True(all[2].Read && all[2].Deleted);
            Assert.IsType<OrFilter>(all[1].Filter);
            Assert.IsType<CurrentDateFilter>(((OrFilter)all[1].Filter).Children[2]);
            Assert.Equal("(Role is exactly Accountant AND Program Version >= 27.0 AND NOT (Trial is true) )", all[0].FilterExpression);

            repository.LoadXMLFeedString(string.Empty, true);
            Assert.Equal(all, repository.AllLiveObjects);
        }

        [Fact]
        public void BadFeedRaisesExceptionAndEmptiesRepository()
        {
            LiveObjectRepository repository = Loaded();
            Exception raised = null;
            repository.Exception += ex => raised = ex;
            repository.LoadXMLFeedString("<LiveObjectList><Objects>", true);
            Assert.NotNull(raised);
            Assert.Empty(repository.AllLiveObjects);
            repository.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            Assert.IsType<FileNotFoundException>(raised);

            string file = Path.GetTempFileName();
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                repository.Load(file);
            }
            File.Delete(file);
            Assert.IsType<IOException>(raised);
        }

        [Fact]
        public void UnsignedOrWronglySignedMessagesAreRejected()
        {
            LiveObjectRepository repository = new LiveObjectRepository("unused.xml");
            List<LiveObject> rejected = new List<LiveObject>();
            repository.SignatureError += lo => rejected.Add(lo);
            string wrong = Feed.Replace("<Subject>Call us</Subject>", "<Subject>Call us</Subject><Signature>" + Convert.ToBase64String(new byte[128]) + "</Signature>");
            repository.LoadXMLFeedString(wrong);
            Assert.Empty(repository.AllLiveObjects);
            Assert.Equal(3, rejected.Count);
            repository.LoadXMLFeedString(wrong, true);
            Assert.Equal(3, repository.AllLiveObjects.Count());
            Assert.Equal(6, rejected.Count);
            repository.AllLiveObjects.First().Saved = true;
            repository.LoadXMLFeedString(wrong, true);
            repository.LoadXMLFeedString(wrong, true);
            Assert.Equal(3, repository.AllLiveObjects.Count());
            Assert.True(repository.AllLiveObjects.First().Saved);
        }

        [Fact]
        public void SaveAndReloadKeepMessagesFiltersAndFlags()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                LiveObjectRepository repository = Loaded(file);
                repository.AllLiveObjects.First().Read = true;
                Assert.True(repository.Save());
                Assert.False(repository.IsFileNewer());
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
                Assert.True(repository.IsFileNewer());

                LiveObjectRepository reloaded = new LiveObjectRepository(file);
                reloaded.Load(true);
                Assert.Equal(repository.AllLiveObjects.Select(o => o.FilterExpression + o.Read + o.GetType()),
                    reloaded.AllLiveObjects.Select(o => o.FilterExpression + o.Read + o.GetType()));
                Assert.False(new LiveObjectRepository(Path.Combine(file, "no", "dir.xml")).Save());

                int assemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
                reloaded.Save();
                reloaded.Load(true);
                Assert.Equal(assemblies, AppDomain.CurrentDomain.GetAssemblies().Length);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValidMessagesFollowParametersOptOutsAndSavedFlag()
        {
            LiveObjectRepository repository = Loaded();
            repository.Parameters = new TestInterop("Role", "Accountant", "Program Version", "27.1", "Trial", "false", "Users", "2", "Renewal", "2026-06-01");
            Assert.Equal(new[] { "For accountants", "Wait" }, repository.ValidLiveObjects.Select(o => o.Subject));

            repository.Parameters = new TestInterop("Role", "Owner", "Users", "9");
            Assert.Equal(new[] { "Call us", "Wait" }, repository.ValidLiveObjects.Select(o => o.Subject));

            repository.AllLiveObjects.First().Saved = true;
            repository.IgnoreMessageTypes = "NEXT,SUPPORTNEWS";
            Assert.Equal(new[] { "For accountants" }, repository.ValidLiveObjects.Select(o => o.Subject));

            repository.Parameters = null;
            repository.IgnoreMessageTypes = "ALERT";
            Assert.Equal(new[] { "Call us", "Wait" }, repository.ValidLiveObjects.Select(o => o.Subject));
        }

        [Fact]
        public void CountsLeaveOutDeletedMessages()
        {
            LiveObjectRepository repository = Loaded();
            repository.Parameters = new TestInterop("Role", "Owner", "Users", "9");
            List<LiveObject> all = repository.AllLiveObjects.ToList();
            all[1].Read = true;
            all[0].Deleted = true;
            int count;
            int unread;
            repository.GetCounts(out count, out unread);
            Assert.Equal(2, count);
            Assert.Equal(1, unread);
        }

        [Fact]
        public void ListSortsUnreadNextFirstAndMovesMessages()
        {
            LiveObjectList list = new LiveObjectList();
            LiveObject a = Message("a", MessageType.ALERT);
            LiveObject b = Message("b", MessageType.NEXT);
            LiveObject c = Message("c", MessageType.NEXT, true);
            list.Add(a);
            list.Add(c);
            list.Add(b);
            list.Sort();
            Assert.Same(b, list[0]);
            Assert.Equal(0, new LiveObjectComparer().Compare(b, b));
            Assert.Equal(0, new LiveObjectComparer().Compare(b, Message("d", MessageType.NEXT)));
            Assert.True(list.Contains(Message("c", MessageType.ALERT)));

            list.MoveUp(list[0]);
            Assert.Same(b, list[0]);
            list.MoveDown(b);
            Assert.Same(b, list[1]);
            list.MoveDown(list[2]);
            Assert.Equal(3, list.Count);
            Assert.Equal(new[] { b, c }, list.GetObjectsOfType(MessageType.NEXT).OrderBy(o => o.Subject));

            list.Remove(c.ID);
            list.Remove(a);
            Assert.False(list.Contains(c));
            list.Insert(0, a);
            Assert.Equal(new[] { a, b }, list.Objects);
            list.Clear();
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void MessageTypeMapLoadsAndWritesItsTypes()
        {
            MessageTypeMap map = new MessageTypeMap();
            map.Load("SAGENEWS,bogus,,ALERT");
            Assert.Equal("ALERT,SAGENEWS", map.ToString());
            map.Remove(MessageType.ALERT);
            map.Add(MessageType.SAGENEWS);
            Assert.Equal("SAGENEWS", map.ToString());
            map.AddAll();
            Assert.Equal("ALERT,SUPPORTNEWS,SAGENEWS,NEXT", map.ToString());
            map.Load(null);
            Assert.False(map.IsIncluded(MessageType.NEXT));
            Assert.Equal("Support News", MessageTypeMap.GetDescription(MessageType.SUPPORTNEWS));
            Assert.Equal(new[] { "Alerts", "Support News", "Sage News", "Success Center" }, MessageTypeMap.MessageTypeDescriptions);
        }
    }
}
