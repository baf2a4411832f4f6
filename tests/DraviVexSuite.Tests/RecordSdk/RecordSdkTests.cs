using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using Galvoza.Core.Data;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using Galvoza.SDKs.NMRecordSDK;
using Xunit;

namespace DraviVexSuite.Tests.RecordSdk
{
	/// <summary>
	/// The record SDK's contract and client side: the NmrRecSet/NmrPlaySet DataSets the server fills and keeps,
	/// NmrProxy forwarding INmrServer over remoting, and NMRClientLib's flag conversion.
	/// </summary>
	public class RecordSdkTests
	{
		static NmrRecSet.RecsRow NewRec(NmrRecSet set, string id)
		{
			// As FileDatabase.CreateRecording adds a new recording: not started, not finished.
			return set.Recs.AddRecsRow(id, "Recordings/" + id, DateTime.Now,
				DateTime.MinValue, DateTime.MaxValue, false, false, null);
		}

		#region NmrRecSet / NmrPlaySet

		[Fact]
		public void RecSet_StateFollowsStartAndEndTimes()
		{
			NmrRecSet set = new NmrRecSet();
			NmrRecSet.RecsRow rec = NewRec(set, "r1");
			Assert.False(rec.HasStarted);
			Assert.False(rec.HasFinished);
			Assert.Null(rec.Source);
			Assert.True(rec.IsSourceNull());

			rec.StartTime = DateTime.Now;		// UpdateRecording
			Assert.True(rec.HasStarted);
			Assert.False(rec.HasFinished);

			rec.EndTime = DateTime.Now;			// CompleteRecording
			Assert.True(rec.HasFinished);

			rec.EndTime = DateTime.MaxValue;	// UpdateOnRestart
			Assert.False(rec.HasFinished);

			// A row built field by field (RecDbConvert) gets its state from the times too.
			NmrRecSet.RecsRow conv = set.Recs.NewRecsRow();
			conv.RecID = "r2";
			conv.Location = "x";
			conv.CreationTime = conv.StartTime = DateTime.Now;
			conv.EndTime = DateTime.MaxValue;
			conv.HasStarted = true;
			conv.HasFinished = false;
			set.Recs.AddRecsRow(conv);
			Assert.True(conv.HasStarted);
			Assert.False(conv.HasFinished);
		}

		[Fact]
		public void RecSet_KeysAndRelationsHoldTheRecordingTogether()
		{
			NmrRecSet set = new NmrRecSet();
			NmrRecSet.RecsRow rec = NewRec(set, "r1");
			NewRec(set, "r2");
			set.MetaData.AddMetaDataRow(rec, DateTime.Now, 17UL, "opened");
			set.ExtData.AddExtDataRow(rec, "recSegRecID", "string", "r0");
			set.ExtData.AddExtDataRow(set.Recs.FindByRecID("r2"), "recSegRecID", "string", "r9");

			Assert.Same(rec, set.Recs.Rows.Find("r1"));
			Assert.Equal("r0", set.ExtData.FindByNameRecID("recSegRecID", "r1").Value);
			Assert.Single(rec.GetMetaDataRows());
			Assert.Single(rec.GetChildRows("RecExtData"));
			Assert.Single(rec.GetChildRows("RecMetaData"));
			// One value per name and recording: CompleteSegment skips a repeated name by this exception.
			Assert.Throws<ConstraintException>(() => set.ExtData.AddExtDataRow(rec, "recSegRecID", "string", "again"));
			Assert.Throws<ConstraintException>(() => NewRec(set, "r1"));

			// An import that finds its id taken renames the recording: its rows follow.
			rec.RecID = "r3";
			Assert.Equal("r3", set.MetaData[0].RecID);
			Assert.NotNull(set.ExtData.FindByNameRecID("recSegRecID", "r3"));

			// RemoveEntry drops the recording with its notes and parameters.
			set.Recs.RemoveRecsRow(rec);
			Assert.Equal(0, set.MetaData.Count);
			Assert.Single(set.ExtData.Rows);
		}

		[Fact]
		public void RecSet_SurvivesTheDatabaseFileRoundTrip()
		{
			NmrRecSet set = new NmrRecSet();
			NmrRecSet.RecsRow rec = NewRec(set, "r1");
			rec.StartTime = DateTime.Now;
			rec.Source = "/video/source/1";
			set.MetaData.AddMetaDataRow(rec, DateTime.Now, NMRClientLib.ConvertMFlags(NmrMetaFlags.ALL), null);
			set.ExtData.AddExtDataRow(rec, "recUseNewFormat", "bool", "True");

			// FileDatabase writes nmrdbx.xml without schema and reads it back into a new set.
			StringWriter file = new StringWriter();
			set.WriteXml(file, XmlWriteMode.IgnoreSchema);
			NmrRecSet read = new NmrRecSet();
			read.ReadXml(new StringReader(file.ToString()));

			NmrRecSet.RecsRow back = read.Recs.FindByRecID("r1");
			Assert.True(back.HasStarted);
			Assert.False(back.HasFinished);
			Assert.Equal("/video/source/1", back.Source);
			NmrRecSet.MetaDataRow meta = Assert.Single(back.GetMetaDataRows());
			Assert.Equal(ulong.MaxValue, meta.Flags);
			Assert.True(meta.IsMetaDataNull());
			Assert.Null(meta.MetaData);
			Assert.Equal("True", read.ExtData.FindByNameRecID("recUseNewFormat", "r1").Value);
		}

		[Fact]
		public void PlaySet_HoldsSessionsWithTheirParamsAndSinks()
		{
			// As Player.GetSessionsByRec fills one set from several PlaySession.AddInfo calls.
			NmrPlaySet set = new NmrPlaySet();
			DateTime created = DateTime.Now;
			NmrPlaySet.PlaysRow play = set.Plays.AddPlaysRow("p1", created, "r1");
			set.ExtData.AddExtDataRow(play, "playSpeed", "double", "2");
			set.Sinks.AddSinksRow(play, "tcp://127.0.0.1:9000");
			set.Sinks.AddSinksRow(play, "file:///tmp/out");
			NmrPlaySet.PlaysRow other = set.Plays.AddPlaysRow("p2", created, "r1");
			set.ExtData.AddExtDataRow(other, "playSpeed", "double", "1");

			Assert.Equal(2, play.GetSinksRows().Length);
			Assert.Equal("2", Assert.Single(play.GetExtDataRows()).Value);
			Assert.Equal("r1", set.Plays.FindByPlayID("p2").RecID);
			Assert.Throws<ConstraintException>(() => set.Plays.AddPlaysRow("p1", created, "r2"));
		}

		#endregion

		#region NMRClientLib

		[Fact]
		public void ConvertMFlags_KeepsEveryBitBothWays()
		{
			ulong stored = NMRClientLib.ConvertMFlags(NmrMetaFlags.START | NmrMetaFlags.PERSIST);
			Assert.Equal(17UL, stored);
			Assert.Equal(NmrMetaFlags.START | NmrMetaFlags.PERSIST, NMRClientLib.ConvertMFlags(stored));

			// A bit with no name stays set, so a filter on it still finds the note.
			NmrMetaFlags unnamed = NMRClientLib.ConvertMFlags(1UL << 40);
			Assert.NotEqual(NmrMetaFlags.NONE, unnamed & NmrMetaFlags.ALL);
			Assert.Equal(NmrMetaFlags.NONE, unnamed & (NmrMetaFlags.START | NmrMetaFlags.PERSIST));
			Assert.Equal(ulong.MaxValue, NMRClientLib.ConvertMFlags(NmrMetaFlags.ALL));
		}

		#endregion

		#region NmrProxy over remoting

		[Fact]
		public void Proxy_ServesTheRecordServerOverRemoting()
		{
			// The server runs in its own application domain, so every call goes over the TCP channel.
			AppDomain serverDomain = AppDomain.CreateDomain("NmrServerDomain", null, AppDomain.CurrentDomain.SetupInformation);
			TcpChannel channel = null;
			try
			{
				ServerHost host = (ServerHost)serverDomain.CreateInstanceAndUnwrap(
					typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
				int port = FreePort();
				host.Start(port);
				channel = OpenChannel("nmrclient", FreePort());

				INmrServer remote = (INmrServer)Activator.GetObject(typeof(INmrServer),
					"tcp://127.0.0.1:" + port + "/NmrServer");

				// The recordings come across by value, keys and relations intact.
				NmrRecSet recs = remote.GetDatabase().GetSessionMetaData("r1", DateTime.MinValue, DateTime.MaxValue,
					null, NmrMetaFlags.PERSIST);
				NmrRecSet.RecsRow rec = recs.Recs.FindByRecID("r1");
				Assert.True(rec.HasFinished);
				NmrRecSet.MetaDataRow meta = Assert.Single(rec.GetMetaDataRows());
				Assert.Equal("note", meta.MetaData);
				Assert.Equal(NmrMetaFlags.PERSIST, NMRClientLib.ConvertMFlags(meta.Flags));
				Assert.Equal("cam1", recs.ExtData.FindByNameRecID("recDeviceID", "r1").Value);

				NmrEvent evt = Assert.Single(remote.PollEvents(DateTime.MinValue));
				Assert.Equal("Recording", evt.Type);

				// A sink registered through the proxy is called back by the server.
				Sink sink = new Sink();
				remote.RegisterEventSink(sink);
				Assert.Equal("Started", sink.Received.Name);
				Assert.True(host.HasSink);
				remote.UnregisterEventSink(sink);
				Assert.False(host.HasSink);
			}
			finally
			{
				if (channel != null)
				{
					ChannelServices.UnregisterChannel(channel);
				}
				AppDomain.Unload(serverDomain);
			}
		}

		static TcpChannel OpenChannel(string name, int port)
		{
			BinaryServerFormatterSinkProvider srvProv = new BinaryServerFormatterSinkProvider();
			srvProv.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable props = new Hashtable();
			props["name"] = name;
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			props["machineName"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), srvProv);
			ChannelServices.RegisterChannel(channel, false);
			return channel;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Publishes an NmrProxy over a fake server in the server's application domain.</summary>
		public sealed class ServerHost : MarshalByRefObject
		{
			private FakeServer m_server;

			public void Start(int port)
			{
				OpenChannel("nmrserver", port);
				m_server = new FakeServer();
				RemotingServices.Marshal(new NmrProxy(m_server), "NmrServer", typeof(INmrServer));
			}

			public bool HasSink
			{
				get { return m_server.RegisteredSink != null; }
			}
		}

		sealed class Sink : MarshalByRefObject, INmrEventSink
		{
			public NmrEvent Received;

			public void SendEvent(INmrServer source, NmrEvent nmrEvent)
			{
				Received = nmrEvent;
			}
		}

		/// <summary>A record server that holds one finished recording.</summary>
		sealed class FakeServer : MarshalByRefObject, INmrServer
		{
			private readonly FakeDatabase m_database = new FakeDatabase();
			public INmrEventSink RegisteredSink;

			public INmrDatabase GetDatabase() { return m_database; }
			public INmrRecorder GetRecorder() { throw new NotSupportedException(); }
			public INmrPlayer GetPlayer() { throw new NotSupportedException(); }

			public NmrEvent[] PollEvents(DateTime since)
			{
				NmrEvent evt = new NmrEvent();
				evt.Type = "Recording";
				evt.Name = "Stopped";
				evt.ID = "r1";
				evt.TimeStamp = DateTime.Now;
				return new NmrEvent[] { evt };
			}

			public void RegisterEventSink(INmrEventSink sink)
			{
				RegisteredSink = sink;
				NmrEvent evt = new NmrEvent();
				evt.Name = "Started";
				sink.SendEvent(this, evt);
			}

			public void UnregisterEventSink(INmrEventSink sink)
			{
				if (RegisteredSink == sink)
				{
					RegisteredSink = null;
				}
			}

			public void SetProps(NamedValue[] props) { throw new NotSupportedException(); }
			public NamedValue[] GetProps(string[] names) { throw new NotSupportedException(); }
			public NamedValue[] ListProps() { throw new NotSupportedException(); }
			public void DeleteProp(string name) { throw new NotSupportedException(); }
		}

		sealed class FakeDatabase : MarshalByRefObject, INmrDatabase
		{
			public NmrRecSet GetSessionMetaData(string recid, DateTime from, DateTime until, string metaRegex, NmrMetaFlags metaTypes)
			{
				NmrRecSet set = new NmrRecSet();
				NmrRecSet.RecsRow rec = set.Recs.AddRecsRow(recid, "Recordings/" + recid, DateTime.Now,
					DateTime.Now.AddHours(-1), DateTime.Now, true, true, "/video/source/1");
				set.MetaData.AddMetaDataRow(rec, DateTime.Now, NMRClientLib.ConvertMFlags(metaTypes), "note");
				set.ExtData.AddExtDataRow(rec, "recDeviceID", "string", "cam1");
				return set;
			}

			public int GetSessionCount() { throw new NotSupportedException(); }
			public bool HasRecording(string id) { throw new NotSupportedException(); }
			public NmrRecSet GetRecordingInfo(string id, bool fIncludeMeta, bool fIncludeRecoredParams) { throw new NotSupportedException(); }
			public NmrRecSet GetSessionInfo(string id) { throw new NotSupportedException(); }
			public void AddMetaData(string recid, string meta, bool persistent) { throw new NotSupportedException(); }
			public NmrRecSet GetAllSessions() { throw new NotSupportedException(); }
			public NmrRecSet GetSessionsByState(bool active, bool inactive, string creatorID, string sourceRegex, string metaRegex, NmrMetaFlags metaTypes) { throw new NotSupportedException(); }
			public NmrRecSet GetSessionsByDateTime(DateTime from, DateTime until, bool fullSpanOnly, string sourceMatch, string regex, NmrMetaFlags metaTypes) { throw new NotSupportedException(); }
		}

		#endregion
	}
}
