// Stand-in for SQL Server: not Microsoft's server. A small TDS 7.4 server on 127.0.0.1 that
// System.Data.SqlClient (with MultipleActiveResultSets=True) talks to; the T-SQL it receives runs
// on SQLite through TSql.cs. Usage: mono SqlServer.exe PORT DATABASE-FILE [SCRIPT.sql ...]
// The scripts (T-SQL batches split on GO lines) run when the database file is new.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class TdsServer
{
    static void Main(string[] args)
    {
        bool fresh = !File.Exists(args[1]);
        TSql db = new TSql(args[1]);
        for (int i = 2; fresh && i < args.Length; i++) db.Script(args[i]);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            TdsConnection c = new TdsConnection(client.GetStream(), db);
            new Thread(c.Run) { IsBackground = true }.Start();
        }
    }
}

class TdsConnection
{
    class Session { public uint SendSeq, RecvSeq; public MemoryStream Msg = new MemoryStream(); }

    Stream s;
    TSql db;
    Dictionary<int, Session> sessions = new Dictionary<int, Session>();

    public TdsConnection(Stream stream, TSql database) { s = stream; db = database; }

    public void Run()
    {
        try
        {
            // The PRELOGIN request is read but its contents are never used, and the reply at 48 is
            // the same fixed bytes for every client, whereas SQL Server answers according to what
            // the client asked for.
            Message(Packet(Read(1)));      // PRELOGIN
            Send(-1, new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                                  15, 0, 7, 208, 0, 0, 2, 0, 1 });
            // The LOGIN7 message is read and ignored, so any user name, password and database are
            // accepted without a check. SQL Server authenticates the login and opens the database
            // it names.
            Message(Packet(Read(1)));      // LOGIN7
            Send(-1, LoginAck());
            while (true)
            {
                byte[] head = Read(1);
                if (head[0] != 0x53) { Handle(-1, head[0], Message(Packet(head))); continue; }
                byte[] h = Read(15);
                int sid = BitConverter.ToUInt16(h, 1);
                byte[] payload = Read((int)BitConverter.ToUInt32(h, 3) - 16);
                Session se;
                if (!sessions.TryGetValue(sid, out se)) sessions[sid] = se = new Session();
                if (h[0] == 0x04) { Smp(0x04, sid, se, null); sessions.Remove(sid); }
                if (h[0] != 0x08) continue;
                se.RecvSeq = BitConverter.ToUInt32(h, 7);
                se.Msg.Write(payload, 8, payload.Length - 8);
                if ((payload[1] & 1) == 0) { Smp(0x02, sid, se, null); continue; }
                byte[] msg = se.Msg.ToArray();
                se.Msg = new MemoryStream();
                Handle(sid, payload[0], msg);
            }
        }
        catch (Exception) { }
        s.Close();
    }

    byte[] Read(int n)
    {
        byte[] b = new byte[n];
        for (int got = 0, r; got < n; got += r)
            if ((r = s.Read(b, got, n - got)) <= 0) throw new EndOfStreamException();
        return b;
    }

    static byte[] Concat(params byte[][] parts)
    {
        MemoryStream m = new MemoryStream();
        foreach (byte[] p in parts) m.Write(p, 0, p.Length);
        return m.ToArray();
    }

    // A plain TDS packet whose first byte has been read.
    byte[] Packet(byte[] head)
    {
        byte[] h = Read(7);
        return Concat(head, h, Read(((h[1] << 8) | h[2]) - 8));
    }

    // The payloads of a plain TDS message's packets, up to the one marked end of message.
    byte[] Message(byte[] first)
    {
        MemoryStream m = new MemoryStream();
        for (byte[] p = first; ; p = Packet(Read(1)))
        {
            m.Write(p, 8, p.Length - 8);
            if ((p[1] & 1) != 0) return m.ToArray();
        }
    }

    void Handle(int sid, byte type, byte[] body)
    {
        TdsWriter w = new TdsWriter();
        if (type == 0x06) { w.Done(0xFD, 0x20, 0, 0); Send(sid, w.ToArray()); return; }
        // Any request type other than a batch, an RPC or an attention gets a bare DONE and has no
        // effect. SQL Server carries out such requests, for example transaction manager requests.
        if (type != 0x01 && type != 0x03) { w.Done(0xFD, 0, 0, 0); Send(sid, w.ToArray()); return; }
        int pos = BitConverter.ToInt32(body, 0);
        List<TSql.Result> results = new List<TSql.Result>();
        try
        {
            if (type == 0x01)
            {
                db.Batch(Encoding.Unicode.GetString(body, pos, body.Length - pos), null, results);
                WriteResults(w, results, 0xFD, true);
            }
            else Rpc(w, body, pos, results);
        }
        catch (Exception e)
        {
            WriteResults(w, results, type == 0x01 ? 0xFD : 0xFF, false);
            w.Error(e.Message.Substring(e.Message.LastIndexOf('\n') + 1));
            w.Done(type == 0x01 ? 0xFD : 0xFE, 0x02, 0, 0);
        }
        Send(sid, w.ToArray());
    }

    static byte[] Sub(byte[] b, int from, int n) { byte[] r = new byte[n]; Array.Copy(b, from, r, 0, n); return r; }

    void WriteResults(TdsWriter w, List<TSql.Result> results, int doneToken, bool final)
    {
        if (final && results.Count == 0 && doneToken == 0xFD) { w.Done(0xFD, 0, 0, 0); return; }
        for (int i = 0; i < results.Count; i++)
        {
            TSql.Result r = results[i];
            if (r.Names != null) w.ResultSet(r);
            int status = (r.Count >= 0 ? 0x10 : 0) | (doneToken == 0xFF || i < results.Count - 1 || !final ? 0x01 : 0);
            w.Done(doneToken, status, r.Names != null ? 0xC1 : 0xC5, Math.Max(r.Count, 0));
        }
    }

    class Param { public string Name; public bool Output; public byte[] TypeInfo; public object Value; }

    void Rpc(TdsWriter w, byte[] b, int p, List<TSql.Result> results)
    {
        int nameLen = BitConverter.ToUInt16(b, p); p += 2;
        string proc;
        // A procedure given by number is recognised only for sp_executesql. Every other number
        // becomes "?", while SQL Server accepts its other numbered system procedures too.
        if (nameLen == 0xFFFF) { proc = BitConverter.ToUInt16(b, p) == 10 ? "sp_executesql" : "?"; p += 2; }
        else { proc = Encoding.Unicode.GetString(b, p, nameLen * 2); p += nameLen * 2; }
        // The RPC option flags are skipped and never acted on.
        p += 2;
        List<Param> ps = new List<Param>();
        while (p < b.Length && b[p] != 0x80 && b[p] != 0xFF && b[p] != 0xFE)
        {
            Param pa = new Param();
            pa.Name = Encoding.Unicode.GetString(b, p + 1, b[p] * 2); p += 1 + b[p] * 2;
            pa.Output = (b[p++] & 1) != 0;
            pa.Value = ReadValue(b, ref p, out pa.TypeInfo);
            ps.Add(pa);
        }
        Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 2; i < ps.Count; i++) args[ps[i].Name] = ps[i].Value;
            db.Batch((string)ps[0].Value, args, results);
            WriteResults(w, results, 0xFF, false);
            // The return status is always 0 here, rather than the value the procedure actually
            // returned.
            w.ReturnStatus(0);
            w.Done(0xFE, 0, 0xE0, 0);
            return;
        }
        foreach (Param pa in ps) args[pa.Name] = pa.Value;
        Dictionary<string, object> outs = db.Proc(proc, args, results);
        WriteResults(w, results, 0xFF, false);
        w.ReturnStatus(0);
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].Output) w.ReturnValue(i, ps[i].Name, ps[i].TypeInfo, outs[ps[i].Name]);
        w.Done(0xFE, 0, 0xE0, 0);
    }

    object ReadValue(byte[] b, ref int p, out byte[] typeInfo)
    {
        int start = p;
        byte t = b[p++];
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
            {
                typeInfo = Sub(b, start, 2);
                int len = b[++p];
                byte[] v = Sub(b, ++p, len); p += len;
                if (len == 0) return null;
                if (t == 0x6D) return len == 4 ? (double)BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                if (t == 0x6F) return len == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3);
                return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v, 0) : len == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
            {
                int max = BitConverter.ToUInt16(b, p); p += 7;
                typeInfo = Sub(b, start, 8);
                Encoding enc = t == 0xE7 || t == 0xEF ? Encoding.Unicode : Encoding.UTF8;
                if (max != 0xFFFF)
                {
                    int len = BitConverter.ToUInt16(b, p); p += 2;
                    if (len == 0xFFFF) return null;
                    p += len;
                    return enc.GetString(b, p - len, len);
                }
                if (BitConverter.ToUInt64(b, p) == ulong.MaxValue) { p += 8; return null; }
                MemoryStream m = new MemoryStream();
                for (p += 8; ; )
                {
                    int chunk = BitConverter.ToInt32(b, p); p += 4;
                    if (chunk == 0) break;
                    m.Write(b, p, chunk); p += chunk;
                }
                return enc.GetString(m.ToArray());
            }
            case 0x63: case 0x23:
            {
                p += 9;
                typeInfo = Sub(b, start, 10);
                int len = BitConverter.ToInt32(b, p); p += 4;
                if (len < 0) return null;
                p += len;
                return (t == 0x63 ? Encoding.Unicode : Encoding.UTF8).GetString(b, p - len, len);
            }
        }
        // Only integer, bit, float, datetime and character parameter types are read. Others such
        // as decimal, uniqueidentifier or binary raise this error, though SQL Server accepts them.
        throw new Exception("Parameter type 0x" + t.ToString("X2") + " is not supported.");
    }

    void Smp(byte flags, int sid, Session se, byte[] data)
    {
        int len = 16 + (data == null ? 0 : data.Length);
        if (flags == 0x08) se.SendSeq++;
        byte[] h = Concat(new byte[] { 0x53, flags }, BitConverter.GetBytes((ushort)sid), BitConverter.GetBytes(len),
                          BitConverter.GetBytes(se.SendSeq), BitConverter.GetBytes(se.RecvSeq + 4), data ?? new byte[0]);
        s.Write(h, 0, h.Length);
    }

    void Send(int sid, byte[] data)
    {
        byte packetId = 1;
        for (int off = 0; off == 0 || off < data.Length; packetId++)
        {
            int n = Math.Min(4096 - 8, data.Length - off);
            bool end = off + n >= data.Length;
            byte[] packet = Concat(new byte[] { 4, (byte)(end ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId, 0 }, Sub(data, off, n));
            off += n;
            if (sid < 0) s.Write(packet, 0, packet.Length);
            else Smp(0x08, sid, sessions[sid], packet);
            if (end) break;
        }
        s.Flush();
    }

    byte[] LoginAck()
    {
        TdsWriter w = new TdsWriter();
        string prog = "SQL Server stand-in";
        w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1); w.Raw(new byte[] { 0x74, 0, 0, 4 });
        w.BVarChar(prog); w.Raw(new byte[] { 15, 0, 7, 208 });
        w.B(0xE3); w.U16(3 + 3 * 2 + 6 * 2); w.B(1); w.BVarChar("EDT"); w.BVarChar("master");
        // The session always reports the database "master", whatever database the login named.
        w.B(0xE3); w.U16(8); w.B(7); w.B(5); w.Raw(TdsWriter.Collation); w.B(0);
        w.Done(0xFD, 0, 0, 0);
        return w.ToArray();
    }
}

class TdsWriter
{
    MemoryStream m = new MemoryStream();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public byte[] ToArray() { return m.ToArray(); }
    public void B(int v) { m.WriteByte((byte)v); }
    public void U16(int v) { B(v); B(v >> 8); }
    public void Raw(byte[] b) { m.Write(b, 0, b.Length); }
    public void BVarChar(string v) { B(v.Length); Raw(Encoding.Unicode.GetBytes(v)); }
    public void UsVarChar(string v) { U16(v.Length); Raw(Encoding.Unicode.GetBytes(v)); }

    public void Done(int token, int status, int curcmd, long count)
    {
        B(token); U16(status); U16(curcmd); Raw(BitConverter.GetBytes(count));
    }

    public void Error(string message)
    {
        byte[] body;
        TdsWriter e = new TdsWriter();
        // Every error is sent with the same fixed number, state and class. SQL Server sends the
        // number and severity belonging to the actual error.
        e.Raw(BitConverter.GetBytes(50000)); e.B(1); e.B(16); e.UsVarChar(message); e.BVarChar("SQLSTANDIN"); e.BVarChar(""); e.Raw(BitConverter.GetBytes(1));
        body = e.ToArray();
        B(0xAA); U16(body.Length); Raw(body);
    }

    public void ReturnStatus(int v) { B(0x79); Raw(BitConverter.GetBytes(v)); }

    public void ReturnValue(int ordinal, string name, byte[] typeInfo, object v)
    {
        B(0xAC); U16(ordinal); BVarChar(name); B(1); Raw(new byte[6]); Raw(typeInfo);
        Value(typeInfo[0] == 0xE7 || typeInfo[0] == 0x63 ? 'S' : typeInfo[0] == 0x6D ? 'F' : typeInfo[0] == 0x6F ? 'D' : typeInfo[1] == 8 ? 'L' : typeInfo[1] == 4 ? 'I' : 'b', v);
    }

    // Column kinds: I int, L bigint, F float, D datetime, S nvarchar(4000), M nvarchar(max)
    public void ResultSet(TSql.Result r)
    {
        char[] kinds = new char[r.Names.Length];
        for (int c = 0; c < kinds.Length; c++) kinds[c] = Kind(r, c);
        B(0x81); U16(kinds.Length);
        for (int c = 0; c < kinds.Length; c++)
        {
            Raw(new byte[] { 0, 0, 0, 0, 1, 0 });
            switch (kinds[c])
            {
                case 'I': B(0x26); B(4); break;
                case 'L': B(0x26); B(8); break;
                case 'F': B(0x6D); B(8); break;
                case 'D': B(0x6F); B(8); break;
                case 'b': B(0x68); B(1); break;
                default: B(0xE7); U16(kinds[c] == 'M' ? 0xFFFF : 8000); Raw(Collation); break;
            }
            BVarChar(r.Names[c]);
        }
        foreach (object[] row in r.Rows)
        {
            B(0xD1);
            for (int c = 0; c < kinds.Length; c++) Value(kinds[c], row[c]);
        }
    }

    static char Kind(TSql.Result r, int c)
    {
        string decl = (r.Types[c] ?? "").ToUpperInvariant();
        // Column types are guessed from the SQLite declared type and from the values in the rows.
        // Only int, bigint, bit, float, datetime and nvarchar are ever described, whereas SQL
        // Server reports each column's real type.
        char k = decl.Contains("INT") ? 'I' : decl == "BIT" ? 'b' : decl.Contains("DATE") ? 'D' : decl == "" ? '?'
               : decl.Contains("FLOAT") || decl.Contains("REAL") || decl.Contains("MONEY") || decl.Contains("DEC") || decl.Contains("NUM") ? 'F' : 'S';
        bool any = false, real = false, big = false;
        foreach (object[] row in r.Rows)
        {
            object v = row[c];
            if (v == null) continue;
            if (v is string && ((string)v).Length > 4000) return 'M';
            bool integer = v is long || v is int;
            any = true;
            real |= v is double;
            big |= integer && (Convert.ToInt64(v) < int.MinValue || Convert.ToInt64(v) > int.MaxValue);
            if (k == 'I' && !integer || k == 'b' && !integer && !(v is bool) || (k == 'F' || k == '?') && !integer && !(v is double) || k == 'D' && !(v is DateTime)) k = 'S';
        }
        if (k == '?') k = !any ? 'S' : real ? 'F' : 'I';
        return k == 'I' && big ? 'L' : k;
    }

    void Value(char kind, object v)
    {
        bool plp = kind == 'M';
        if (v == null) { if (plp) Raw(BitConverter.GetBytes(ulong.MaxValue)); else if (kind == 'S') U16(0xFFFF); else B(0); return; }
        switch (kind)
        {
            case 'I': B(4); Raw(BitConverter.GetBytes(Convert.ToInt32(v))); return;
            case 'L': B(8); Raw(BitConverter.GetBytes(Convert.ToInt64(v))); return;
            case 'b': B(1); B(Convert.ToInt32(v) != 0 ? 1 : 0); return;
            case 'F': B(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); return;
            case 'D':
                DateTime d = v as DateTime? ?? DateTime.Parse(v.ToString());
                B(8); Raw(BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days));
                Raw(BitConverter.GetBytes((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3))); return;
        }
        byte[] text = Encoding.Unicode.GetBytes(TSql.Text(v));
        if (!plp) { U16(text.Length); Raw(text); return; }
        Raw(BitConverter.GetBytes((ulong)text.Length)); Raw(BitConverter.GetBytes(text.Length)); Raw(text); Raw(new byte[4]);
    }
}
