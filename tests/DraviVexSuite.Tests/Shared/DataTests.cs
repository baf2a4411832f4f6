using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Galvoza.Core.Data;
using Xunit;

namespace DraviVexSuite.Tests.Shared
{
    public class DataTests
    {
        private static T XmlRoundTrip<T>(T obj)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringWriter sw = new StringWriter();
            ser.Serialize(sw, obj);
            return (T)ser.Deserialize(new StringReader(sw.ToString()));
        }

        [Fact]
        public void DC_TextForm_RoundTripsCultureInvariant()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", DC.ToString(1.5));
                Assert.Equal(0.1, DC.FromString(DC.ToString(0.1), "float64"));
                Assert.Equal(2.25f, DC.FromString(DC.ToString(2.25f), "float32"));
                Assert.Equal(-7L, DC.FromString(DC.ToString(-7L), "int64"));
                Assert.Equal((byte)200, DC.FromString("200", "uint8"));
                Assert.Throws<OverflowException>(() => DC.FromString("300", "uint08"));
                TimeSpan ts = new TimeSpan(0, 13, 4, 5, 500);
                Assert.Equal(ts, DC.FromString(DC.ToString(ts), "timespan"));
                Guid g = Guid.NewGuid();
                Assert.Equal(g, DC.FromString(DC.ToString(g), DC.GetType(g)));

                byte[] bin = new byte[] { 0, 1, 254, 255 };
                Assert.Equal(Convert.ToBase64String(bin), DC.ToString(bin));
                Assert.Equal(bin, (byte[])DC.FromString(DC.ToString(bin), "binary"));

                // Times are written in UTC and read back as local: compare instants.
                DateTime utc = new DateTime(2020, 1, 2, 13, 4, 5, 500, DateTimeKind.Utc);
                Assert.Equal("2020-01-02 13:04:05.5000000", DC.ToString(utc));
                DateTime back = (DateTime)DC.FromString(DC.ToString(utc), "datetime");
                Assert.Equal(utc, back.ToUniversalTime());
                DateTime local = new DateTime(2021, 6, 30, 23, 59, 1, DateTimeKind.Local);
                Assert.Equal(local.ToUniversalTime(), ((DateTime)DC.FromString(DC.ToString(local), "datetime")).ToUniversalTime());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DC_RefusesUnsupportedTypesAndNames()
        {
            Assert.False(DC.ValueIsAllowed(1m));
            Assert.False(DC.ValueIsAllowed(DayOfWeek.Monday));
            Assert.Throws<ArgumentException>(() => DC.ToString('c'));
            Assert.Throws<ArgumentException>(() => DC.FromString("1", "decimal"));
            Assert.Throws<ArgumentException>(() => new NamedValue("cam-1", 1));
        }

        [Fact]
        public void NamedValue_XmlRoundTrip()
        {
            NamedValue nv = new NamedValue("start", new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc));
            NamedValue back = XmlRoundTrip(nv);
            Assert.Equal("start", back.Name);
            Assert.Equal("datetime", back.TypeString);
            Assert.Equal(((DateTime)nv.Value).ToUniversalTime(), ((DateTime)back.Value).ToUniversalTime());

            NamedValue url = XmlRoundTrip(new NamedValue("url", "rtsp://host:554/a"));
            Assert.Equal("rtsp://host:554/a", url.Value);
        }

        [Fact]
        public void NewNamedValue_XmlRoundTrip()
        {
            NewNamedValue nv = new NewNamedValue("httpport", (ushort)8080);
            NewNamedValue back = XmlRoundTrip(nv);
            Assert.Equal("httpport", back.Name);
            Assert.Equal((ushort)8080, back.Value);
            Assert.Equal(8080L, back.AsInteger);

            NewNamedValue bin = XmlRoundTrip(new NewNamedValue("key", new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])bin.Value);

            // A name is set once only.
            Assert.Throws<InvalidOperationException>(() => back.Name = "other");
            Assert.Throws<ArgumentException>(() => new NewNamedValue("bad name", 1));
        }

        [Fact]
        public void DataValue_FromType_IsTypedEmptyValue()
        {
            NewNamedValue port = new NewNamedValue("port", typeof(ushort));
            Assert.Equal((ushort)0, port.Value);
            Assert.Equal("uint16:0", port.Serialized);

            // A reference type has no value but keeps its type through XML.
            NewNamedValue address = new NewNamedValue("address", typeof(string));
            Assert.Null(address.Value);
            Assert.Equal("string:", address.Serialized);
            Assert.Equal("", XmlRoundTrip(address).Value);

            Assert.Throws<ArgumentException>(() => new NewNamedValue("d", typeof(decimal)));
            Assert.Throws<ArgumentException>(() => new NewNamedValue("n", null));
        }

        [Fact]
        public void DataList_StoresRoundTrippedValuesOfOneType()
        {
            NamedList list = new NamedList("keys", typeof(byte[]));
            byte[] key = new byte[] { 9, 8, 7 };
            list.Add(key);
            Assert.NotSame(key, list[0]);
            Assert.Equal(key, (byte[])list[0]);
            Assert.True(list.Contains(key));
            Assert.Equal(0, list.IndexOf(key));
            list.Remove(new byte[] { 9, 8, 7 });
            Assert.Equal(0, list.Count);
            list.Add(key);
            Assert.Throws<ArgumentException>(() => list.Add("text"));
            Assert.Throws<ArgumentNullException>(() => list.Add(null));
            Assert.Throws<InvalidOperationException>(() => list.Name = "other");

            DateTime t = new DateTime(2019, 3, 4, 5, 6, 7, 123, DateTimeKind.Utc);
            DataList times = new DataList(new object[] { t });
            Assert.True(times.Contains(t.ToLocalTime()));
            Assert.Equal(0, times.IndexOf(t));

            Assert.Throws<ArgumentException>(() => new DataList(new object[] { 1, 2L }));
        }

        [Fact]
        public void DataList_Untyped_TakesTypeOfFirstValue()
        {
            DataList list = new DataList();
            list.Insert(0, 5);
            Assert.Throws<ArgumentException>(() => list.Add("5"));
            Assert.Equal(1, list.Add(6));
        }
    }
}
