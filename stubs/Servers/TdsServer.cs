// Stand-in for SQL Server's network side: the part of TDS 7.4 that Mono's System.Data.SqlClient
// uses for GYUntil's calls (prelogin without TLS, login, SQL batches, transaction manager
// requests, attention), handing the SQL to a SQLite Database a connection.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers;

public class TdsServer(string dataDir)
{
    static readonly byte[] TransactionDescriptor = [1, 0, 0, 0, 0, 0, 0, 0];
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly object SchemaLock = new();

    public void Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    void Serve(TcpClient client)
    {
        Database? database = null;
        int packetSize = 4096;
        try
        {
            using NetworkStream stream = client.GetStream();
            while (ReadMessage(stream, out byte type, out byte[] message))
            {
                var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                switch (type)
                {
                    case 0x12: // PRELOGIN: version, encryption not supported, instance, no MARS
                        reply.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF });
                        reply.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                        break;
                    case 0x10: // LOGIN7
                        packetSize = BitConverter.ToInt32(message, 8);
                        // Login checks no user name or password, and a database name with no file
                        // gets a new SQLite file with schema and seed, unlike SQL Server, which
                        // rejects unknown logins and databases. An empty name opens master.
                        string name = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
                        lock (SchemaLock)
                        {
                            database = new Database(dataDir, name.Length > 0 ? name : "master");
                        }
                        EnvChange(reply, 1, BVarChar(name), BVarChar("master"));
                        EnvChange(reply, 4, BVarChar(packetSize.ToString()), BVarChar("4096"));
                        Token(reply, 0xAD, w =>
                        {
                            w.Write((byte)1);
                            w.Write(new byte[] { 0x74, 0, 0, 4 });
                            w.Write(BVarChar("Servers"));
                            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                        });
                        Done(reply, 0, 0, -1);
                        break;
                    case 0x01: // SQL batch: ALL_HEADERS, then the text
                        int headers = BitConverter.ToInt32(message, 0);
                        Batch(reply, database!, Encoding.Unicode.GetString(message, headers, message.Length - headers));
                        break;
                    case 0x0E: // transaction manager request: begin, commit or rollback
                        switch (BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0)))
                        {
                            case 5:
                                database!.Begin();
                                // Every transaction gets the same fixed descriptor, and the
                                // ALL_HEADERS that carry it in later requests are skipped unread,
                                // unlike SQL Server, which gives each transaction its own.
                                EnvChange(reply, 8, BVarByte(TransactionDescriptor), BVarByte([]));
                                break;
                            case 7:
                                database!.Commit();
                                EnvChange(reply, 9, BVarByte([]), BVarByte(TransactionDescriptor));
                                break;
                            case 8:
                                database!.Rollback();
                                EnvChange(reply, 10, BVarByte([]), BVarByte(TransactionDescriptor));
                                break;
                        }
                        Done(reply, 0, 0, -1);
                        break;
                    case 0x06: // attention
                        // Nothing is cancelled: each batch has already run to its end before the
                        // next message is read, so attention only gets its acknowledging DONE.
                        Done(reply, 0x20, 0, -1);
                        break;
                }
                Send(stream, ((MemoryStream)reply.BaseStream).ToArray(), packetSize);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("connection ended: " + e.Message);
        }
        finally
        {
            database?.Dispose();
            client.Dispose();
        }
    }

    /// <summary>Reads the packets of one message up to the one marked end of message.</summary>
    static bool ReadMessage(Stream stream, out byte type, out byte[] message)
    {
        var body = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadExactly(stream, header)) break;
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(stream, payload)) break;
            body.Write(payload);
        }
        while ((header[1] & 1) == 0);
        message = body.ToArray();
        return type != 0;
    }

    static bool ReadExactly(Stream stream, byte[] buffer)
    {
        try
        {
            stream.ReadExactly(buffer);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }

    /// <summary>Sends a reply split into packets of the agreed size.</summary>
    static void Send(Stream stream, byte[] data, int packetSize)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            // Each packet carries SPID 0 and packet number 1, where SQL Server sends the session's
            // SPID and numbers a message's packets in turn.
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0]);
            stream.Write(data, offset, length);
            offset += length;
        }
        while (offset < data.Length);
    }

    static void Batch(BinaryWriter w, Database database, string sql)
    {
        var results = new List<Result>();
        try
        {
            database.Run(sql, results.Add);
        }
        catch (Exception e)
        {
            Write(w, results, true);
            Token(w, 0xAA, e2 =>
            {
                e2.Write(50000);
                e2.Write((byte)1);
                e2.Write((byte)16);
                e2.Write((ushort)e.Message.Length);
                e2.Write(e.Message.ToCharArray());
                e2.Write(BVarChar("Servers"));
                e2.Write(BVarChar(""));
                e2.Write(1);
            });
            Done(w, 0x02, 0, -1);
            return;
        }
        Write(w, results, false);
        if (results.Count == 0) Done(w, 0, 0, -1);
    }

    static void Write(BinaryWriter w, List<Result> results, bool more)
    {
        for (int r = 0; r < results.Count; r++)
        {
            Result result = results[r];
            if (result.IsQuery)
            {
                w.Write((byte)0x81);
                w.Write((ushort)result.Names.Length);
                for (int i = 0; i < result.Names.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)1);
                    switch (result.Types[i])
                    {
                        case 'I': w.Write(new byte[] { 0x26, 4 }); break;
                        case 'B': w.Write(new byte[] { 0x26, 8 }); break;
                        case 'F': w.Write(new byte[] { 0x6D, 8 }); break;
                        case 'D': w.Write(new byte[] { 0x6F, 8 }); break;
                        default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                    }
                    w.Write(BVarChar(result.Names[i]));
                }
                foreach (object?[] row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++) Value(w, result.Types[i], row[i]);
                }
            }
            ushort status = (ushort)((result.Count >= 0 ? 0x10 : 0) | (r < results.Count - 1 || more ? 0x01 : 0));
            Done(w, status, (ushort)(result.IsQuery ? 0xC1 : 0xC3), result.Count);
        }
    }

    static void Value(BinaryWriter w, char type, object? value)
    {
        DateTime? date = type == 'D' ? Database.ToDate(value) : null;
        if (value == null || (type == 'D' && date == null))
        {
            if (type == 'S') w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        switch (type)
        {
            case 'I': w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
            case 'B': w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
            // '' reads as 0, as SQL Server stores it in a float column.
            case 'F': w.Write((byte)8); w.Write(value is "" ? 0.0 : Convert.ToDouble(value)); break;
            case 'D':
                w.Write((byte)8);
                w.Write((date!.Value.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(date.Value.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            default:
                string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
                w.Write((ushort)(text.Length * 2));
                w.Write(text.ToCharArray());
                break;
        }
    }

    static void Done(BinaryWriter w, ushort status, ushort command, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write(command);
        w.Write(Math.Max(count, 0));
    }

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        Token(w, 0xE3, e => { e.Write(type); e.Write(newValue); e.Write(oldValue); });
    }

    /// <summary>Writes a token whose body follows its two-byte length.</summary>
    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        var inner = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        body(inner);
        byte[] bytes = ((MemoryStream)inner.BaseStream).ToArray();
        w.Write(token);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

    static byte[] BVarByte(byte[] data) => [(byte)data.Length, .. data];
}
