// Stand-in for the game's servers (not rebuilt): the version server. 5000 checks the build against
// this server's version and names the table archive and asset list; 5001 authorizes a player (a new
// one gets an id and key) and names the game server.
using System;
using Nettention.Proud;
using NetworkCommon;

namespace StandInServer
{
    class VersionServer : RmiStub
    {
        /// <summary>
        /// The host the server's file URLs name; LocalUrl sends them to this machine.
        /// </summary>
        public const string FileHost = "http://cdn.game.example";

        readonly GameServer _server;
        readonly NetServer _net = new NetServer();
        readonly RmiProxy _proxy = new RmiProxy();

        public VersionServer(GameServer server)
        {
            _server = server;
        }

        public void Start()
        {
            _net.AttachProxy(_proxy);
            _net.AttachStub(this);
            _net.Start(_server.VersionPort, new Nettention.Proud.Guid(VersionValues.ProtocolGuid));
        }

        public void Stop() { _net.Stop(); }
        public void Frame() { _net.FrameMove(); }

        /// <summary>
        /// Same major and minor version, as Authenticator matches the server list.
        /// </summary>
        public static bool SameVersion(string a, string b)
        {
            string[] x = a.Split('.'), y = b.Split('.');
            return x.Length > 1 && y.Length > 1 && x[0] == y[0] && x[1] == y[1];
        }

        public override bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
        {
            Message m = pa.ReadOnlyMessage;
            m.ReadOffset = 0;
            RmiID id;
            if (!m.Read(out id))
                return true;
            Packable reply = null;
            if (id == C2VSProtocol.VersionRequest)
            {
                var q = (Pack_CheckVersion)PacketHelper.ToPacket(typeof(Pack_CheckVersion), m);
                string res = Tables.Revision(Encryption.FILE_EXTENTION), asset = Tables.Revision(AssetVersionManager.FILE_EXTENTION);
                reply = new Pack_VersionResult
                {
                    errCode = SameVersion(q.buildVersion ?? "", VersionValues.BuildVersion) ? ErrCode.None : ErrCode.NotFound_Matched_Version_GameServer,
                    resVersion = int.Parse(res),
                    resUrl = FileHost + "/Table/" + res + Encryption.FILE_EXTENTION,
                    assetUrl = FileHost + "/Asset/AOS/" + asset + AssetVersionManager.FILE_EXTENTION + "," + FileHost + "/Asset/IOS/" + asset + AssetVersionManager.FILE_EXTENTION,
                };
            }
            else if (id == C2VSProtocol.AuthRequest)
                reply = Authorize((Pack_Authorization)PacketHelper.ToPacket(typeof(Pack_Authorization), m));
            if (reply != null)
                _proxy.RmiSend(new[] { pa.RemoteHostID }, RmiContext.ReliableSend, reply.GetMessage(id), id.ToString(), id);
            return true;
        }

        Pack_Authorization_Result Authorize(Pack_Authorization q)
        {
            var r = new Pack_Authorization_Result { id = "", key = "", instantGUIDKey = "", ip = "127.0.0.1", port = _server.GamePort, databaseID = 1 };
            bool known = !string.IsNullOrEmpty(q.id);
            PlayerState p = known ? _server.Players.Find(q.id) : _server.Players.Create();
            if (p == null || (known && p.key != q.key))
            {
                r.code = ErrCode.ID_OR_Key_MisMatch;
                return r;
            }
            p.instantKey = System.Guid.NewGuid().ToString("N");
            _server.Players.Save(p);
            r.id = p.id.ToString();
            r.key = p.key;
            r.instantGUIDKey = p.instantKey;
            return r;
        }
    }
}
