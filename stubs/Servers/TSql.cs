// Stand-in for SQL Server's query engine: one SQLite database a database name, and only the
// T-SQL that GYUntil's SQL uses turned into SQLite (statements without ';' between them, TOP n,
// "name = expr" select items, '+' next to a string, GETDATE, CONVERT, LEN, DATEDIFF, identity,
// exec of a procedure from sql/schema.sql).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Servers;

/// <summary>One statement's result: the rows of a query, or the rows a change affected.</summary>
public class Result
{
    public string[] Names = [];
    public char[] Types = []; // I int, B bigint, F float, D datetime, S nvarchar
    public List<object?[]> Rows = [];
    public int Count = -1;
    public bool IsQuery;
}

public class Database : IDisposable
{
    static readonly string[] StatementStarts = ["SELECT", "INSERT", "UPDATE", "DELETE", "EXEC", "CREATE"];
    static readonly Regex ProcedurePattern = new(@"^\s*CREATE\s+PROC(EDURE)?\s+(\w+)(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    // The procedures of sql/schema.sql, read once for every connection.
    static readonly Dictionary<string, (string[] Parameters, string Body)> Procedures = Batches("schema.sql")
        .Select(batch => ProcedurePattern.Match(batch)).Where(m => m.Success)
        .ToDictionary(m => m.Groups[2].Value.ToLowerInvariant(),
            m => (Regex.Matches(m.Groups[3].Value, @"@\w+").Select(p => p.Value).ToArray(), m.Groups[4].Value));
    readonly SqliteConnection connection;
    SqliteTransaction? transaction;

    /// <summary>Opens the database's file in dataDir; a new one gets the schema, then the seed.</summary>
    public Database(string dataDir, string name)
    {
        string file = Path.Combine(dataDir, name + ".db");
        bool isNew = !File.Exists(file);
        connection = new SqliteConnection("Data Source=" + file);
        connection.Open();
        // Gives text in the form yyyy-MM-dd HH:mm:ss.fff, where SQL Server's GETDATE gives a
        // datetime.
        connection.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), false);
        connection.CreateFunction("len", (object? value) => value == null ? (int?)null : Text(value).TrimEnd().Length);
        // The type only sets a length, 30 when it names none, and the result is always text:
        // CONVERT(int, 7) gives the text 7, unlike SQL Server, which returns the named type.
        connection.CreateFunction("convert", (string type, object? value) => ConvertTo(type, value, null));
        // Any style but 121 gives yyyy-MM-dd HH:mm:ss, while SQL Server formats each style its own
        // way.
        connection.CreateFunction("convert", (string type, object? value, long style) => ConvertTo(type, value, style));
        // The unit is ignored and calendar days are counted, so a month unit over dates 60 days
        // apart gives 60, not SQL Server's count of months crossed.
        connection.CreateFunction("datediff", (string unit, object? start, object? end) =>
            ToDate(start) is DateTime a && ToDate(end) is DateTime b ? (b.Date - a.Date).Days : (int?)null);
        if (isNew)
        {
            foreach (string batch in Batches("schema.sql").Where(b => !ProcedurePattern.IsMatch(b)).Concat(Batches("seed.sql")))
            {
                Run(batch, _ => { });
            }
        }
    }

    static IEnumerable<string> Batches(string file)
    {
        // Whole-line comments are dropped, and GO lines separate the batches.
        string text = Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)), @"^\s*--.*$", "", RegexOptions.Multiline);
        return Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    }

    public void Begin() => transaction = connection.BeginTransaction();

    public void Commit()
    {
        transaction?.Commit();
        transaction = null;
    }

    public void Rollback()
    {
        transaction?.Rollback();
        transaction = null;
    }

    public void Dispose()
    {
        transaction?.Dispose();
        connection.Dispose();
    }

    /// <summary>Runs each statement of the batch and hands on its result; an error throws.</summary>
    public void Run(string batch, Action<Result> emit, Dictionary<string, object>? parameters = null)
    {
        batch = Regex.Replace(batch, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        foreach (List<string> statement in Split(Tokenize(batch)))
        {
            List<string> words = statement.Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            if (words[0].Equals("EXEC", StringComparison.OrdinalIgnoreCase))
            {
                // Only the procedure's summed row count comes back and its query results are
                // dropped. A left-out argument becomes NULL, unlike SQL Server, which returns
                // those results and rejects a missing argument that has no default.
                var (names, body) = Procedures[words[1].ToLowerInvariant()];
                var values = new Dictionary<string, object>();
                string[] args = words.Skip(2).Where(w => w != ",").ToArray();
                for (int i = 0; i < names.Length; i++)
                {
                    values[names[i]] = i < args.Length ? Literal(args[i]) : DBNull.Value;
                }
                int count = 0;
                Run(body, r => count += Math.Max(r.Count, 0), values);
                emit(new Result { Count = count });
                continue;
            }
            using SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = Translate(statement);
            foreach (var p in parameters ?? [])
            {
                if (command.CommandText.Contains(p.Key))
                {
                    command.Parameters.AddWithValue(p.Key, p.Value);
                }
            }
            using SqliteDataReader reader = command.ExecuteReader();
            var result = new Result { IsQuery = reader.FieldCount > 0 };
            result.Names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            string[] declared = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
            while (reader.Read())
            {
                result.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
            }
            result.Count = result.IsQuery ? result.Rows.Count : reader.RecordsAffected;
            result.Types = declared.Select((d, i) => TypeOf(d, result.Rows.Select(r => r[i]).Where(v => v != null))).ToArray();
            emit(result);
        }
    }

    static char TypeOf(string declared, IEnumerable<object?> values)
    {
        if (declared == "int") return 'I';
        if (declared == "datetime") return 'D';
        if (declared is "float" or "real") return 'F';
        if (declared.Contains("char") || declared.Contains("text") || values.Any(v => v is string or byte[])) return 'S';
        if (values.Any(v => v is double)) return 'F';
        // An int identity column, declared INTEGER once translated, comes back as bigint, unlike
        // SQL Server's int.
        return values.Any() ? 'B' : 'S';
    }

    static object Literal(string token)
    {
        return token.StartsWith('\'') ? token[1..^1].Replace("''", "'") : double.Parse(token, CultureInfo.InvariantCulture);
    }

    static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    /// <summary>Stored text as a date; '' is 1900-01-01, as SQL Server stores it.</summary>
    public static DateTime? ToDate(object? value)
    {
        if (value == null) return null;
        string text = Text(value);
        if (text.Trim().Length == 0) return new DateTime(1900, 1, 1);
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : null;
    }

    static string? ConvertTo(string type, object? value, long? style)
    {
        if (value == null) return null;
        string text = Text(value);
        if (style != null && ToDate(value) is DateTime date)
        {
            text = date.ToString(style == 121 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        Match m = Regex.Match(type, @"\((\d+)\)");
        int length = m.Success ? int.Parse(m.Groups[1].Value) : 30;
        return text.Length > length ? text[..length] : text;
    }

    static List<string> Tokenize(string sql)
    {
        var tokens = new List<string>();
        for (int i = 0; i < sql.Length;)
        {
            int start = i;
            char c = sql[i];
            if (c == '\'')
            {
                for (i++; i < sql.Length; i++)
                {
                    if (sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')) break;
                    if (sql[i] == '\'') i++;
                }
                i++;
            }
            else if (char.IsWhiteSpace(c))
            {
                while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
            }
            else if (IsWordChar(c))
            {
                while (i < sql.Length && IsWordChar(sql[i])) i++;
            }
            else
            {
                i++;
            }
            tokens.Add(sql[start..Math.Min(i, sql.Length)]);
        }
        return tokens;
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@';

    /// <summary>Splits a batch where a statement keyword or ';' stands outside parentheses.</summary>
    static IEnumerable<List<string>> Split(List<string> tokens)
    {
        var statement = new List<string>();
        int depth = 0;
        foreach (string token in tokens)
        {
            depth += token == "(" ? 1 : token == ")" ? -1 : 0;
            bool starts = depth == 0 && StatementStarts.Contains(token.ToUpperInvariant());
            if ((starts || token == ";") && statement.Any(t => !string.IsNullOrWhiteSpace(t)))
            {
                yield return statement;
                statement = [];
            }
            if (token != ";") statement.Add(token);
        }
        if (statement.Any(t => !string.IsNullOrWhiteSpace(t))) yield return statement;
    }

    static string Translate(List<string> t)
    {
        string[] o = t.ToArray();
        int[] depth = new int[t.Count];
        for (int i = 0, d = 0; i < t.Count; i++)
        {
            if (t[i] == ")") d--;
            depth[i] = d;
            if (t[i] == "(") d++;
        }
        int Next(int i)
        {
            for (i++; i < t.Count && string.IsNullOrWhiteSpace(t[i]); i++) { }
            return i;
        }
        int Previous(int i)
        {
            for (i--; i >= 0 && string.IsNullOrWhiteSpace(t[i]); i--) { }
            return i;
        }
        bool IsString(int i) => i >= 0 && i < t.Count && t[i].StartsWith('\'');
        string? limit = null;
        for (int i = 0; i < t.Count; i++)
        {
            string word = t[i].ToUpperInvariant();
            // '+' becomes concatenation only beside a string literal. Between two columns it stays
            // SQLite's numeric addition, unlike SQL Server, which joins two string columns.
            if (t[i] == "+" && (IsString(Previous(i)) || IsString(Next(i))))
            {
                o[i] = "||";
            }
            else if ((word == "CONVERT" || word == "DATEDIFF") && Next(i) < t.Count && t[Next(i)] == "(")
            {
                // The first argument is a type or a date part: it goes in as a string.
                int a = Next(i) + 1, j = a;
                for (; j < t.Count && !(t[j] == "," && depth[j] == depth[a]); j++) o[j] = "";
                o[a] = "'" + string.Concat(t.GetRange(a, j - a)).Trim() + "'";
            }
            else if (word == "SELECT")
            {
                int start = i + 1, k = Next(i);
                if (k < t.Count && t[k].Equals("TOP", StringComparison.OrdinalIgnoreCase))
                {
                    int n = Next(k);
                    // TOP in a nested select is removed with no limit put in its place, so the
                    // subquery returns every row, unlike SQL Server.
                    if (depth[i] == 0) limit = t[n];
                    o[k] = o[n] = "";
                    start = n + 1;
                }
                // Rewrites each "name = expr" item of the select list as "expr AS name".
                for (int item = start, j = start; j <= t.Count; j++)
                {
                    bool end = j == t.Count || depth[j] < depth[i] || (depth[j] == depth[i] && t[j].Equals("FROM", StringComparison.OrdinalIgnoreCase));
                    if (!end && !(t[j] == "," && depth[j] == depth[i])) continue;
                    int a = Next(item - 1), b = Next(a), last = Previous(j);
                    if (b < j && t[b] == "=" && IsWordChar(t[a][0]))
                    {
                        o[a] = o[b] = "";
                        o[last] += " AS " + t[a];
                    }
                    if (end) break;
                    item = j + 1;
                }
            }
        }
        return string.Concat(o) + (limit != null ? " LIMIT " + limit : "");
    }
}
