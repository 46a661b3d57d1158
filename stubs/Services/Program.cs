// Stand-in for the three remote services of the writing assistant (the writing service, the
// language-analysis service and the translation service), which are an AI product's servers and
// cannot be had here. It listens on 127.0.0.1 only and answers every request the client sends with
// a reply computed from that request's own text, in the shapes the client reads:
//   POST /api/       writing service, dispatched on header.fn
//   POST /nlu/api/   language analysis (restore case)
//   POST /api/imt    translation
// Usage: EffiditServices <port>; the program is pointed at it with "services_url" in preferences.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace Effidit.Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            using (StandInServer server = StandInServer.Start(port))
            {
                Console.WriteLine("listening on " + server.Url);
                new ManualResetEvent(false).WaitOne();
            }
        }
    }

    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener listener_ = new HttpListener();

        public string Url { get; private set; }

        public static StandInServer Start(int port)
        {
            StandInServer server = new StandInServer { Url = string.Format("http://127.0.0.1:{0}/", port) };
            server.listener_.Prefixes.Add(server.Url);
            server.listener_.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        public void Dispose() { listener_.Close(); }

        private void Serve()
        {
            while (listener_.IsListening)
            {
                HttpListenerContext context;
                try { context = listener_.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            DateTime start = DateTime.Now;
            string path = context.Request.Url.AbsolutePath;
            string body = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            HttpListenerResponse response = context.Response;
            response.ContentType = "application/json; charset=utf-8";
            try
            {
                JsonObject req = JsonNode.Parse(body).AsObject();
                string fn = (string)req["header"]?["fn"];
                if (path.EndsWith("/imt"))
                    Reply(response, Translation(req), start);
                else if (path.StartsWith("/nlu"))
                    Reply(response, Nlu(req), start);
                else if (fn == "prompt_generation" || fn == "stream_rewriting")
                    Stream(response, fn == "prompt_generation" ? Generate(req) : Rewrite(Seg(req, 0), 1).FirstOrDefault() ?? Seg(req, 0));
                else
                    Reply(response, Writing(fn, req), start);
            }
            catch (Exception ex)
            {
                response.StatusCode = 400;
                Write(response, Encoding.UTF8.GetBytes(new JsonObject { ["error"] = ex.Message }.ToJsonString()));
            }
            response.Close();
        }

        private static readonly System.Text.Json.JsonSerializerOptions Json = new System.Text.Json.JsonSerializerOptions {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static void Reply(HttpListenerResponse response, JsonObject reply, DateTime start)
        {
            reply["header"] = new JsonObject { ["ret_code"] = 0, ["ret_msg"] = "", ["time_cost_ms"] = (DateTime.Now - start).TotalMilliseconds };
            Write(response, Encoding.UTF8.GetBytes(reply.ToJsonString(Json)));
        }

        private static void Write(HttpListenerResponse response, byte[] bytes)
        {
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Flush();
        }

        // Streamed replies: JSON objects back to back, each indented so that the next one starts with
        // "{\n" right after the previous "}" (the client's chunk framing); each chunk is a piece of text.
        private static void Stream(HttpListenerResponse response, string text)
        {
            response.SendChunked = true;
            var options = new System.Text.Json.JsonSerializerOptions(Json) { WriteIndented = true };
            foreach (string piece in Regex.Split(text, @"(?<=[\s，。,.!?！？])").Where(p => p.Length > 0))
            {
                var chunk = new JsonObject { ["header"] = new JsonObject { ["ret_code"] = "succ", ["ret_msg"] = "" }, ["chunk"] = piece };
                Write(response, Encoding.UTF8.GetBytes(chunk.ToJsonString(options)));
                Thread.Sleep(5);
            }
        }

        // ------------------------------------------------------------------ writing service

        private static JsonObject Writing(string fn, JsonObject req)
        {
            string style = (string)req["header"]?["style"];
            int k = (int?)req["k"] ?? 10;
            switch (fn)
            {
                case "text_polish":
                {
                    string text = Span(req), prompt = Seg(req, 1);
                    if (style == "m2a" || style == "a2m")
                        return new JsonObject { ["rewriting_list"] = Items(new[] { Classical(text, style == "m2a") }, null) };
                    return new JsonObject {
                        ["rewriting_list"] = Items(Rewrite(text, k), null),
                        ["phrase_list"] = new JsonArray(),
                        ["expand_list"] = Items(new[] { Expand(text, prompt) }, null) };
                }
                case "rewriting_and_expansion":
                {
                    string text = Span(req), prompt = Seg(req, 1);
                    JsonArray list = new JsonArray();
                    if (style == "m2a" || style == "a2m")
                        list = Items(new[] { Classical(text, style == "m2a") }, "rewriting");
                    if (style == "rewriting" || style == "both")
                        list = Items(Rewrite(text, k), "rewriting");
                    if (style == "expansion" || style == "both")
                        list.Add(Items(new[] { Expand(text, prompt) }, "expansion")[0].DeepClone());
                    return new JsonObject { ["item_list"] = list };
                }
                case "summary":
                    return new JsonObject { ["summary"] = Summarize(Span(req)) };
                case "poetry":
                    return new JsonObject { ["item_list"] = Poetry(req) };
                case "couplet":
                    return new JsonObject { ["item_list"] = Couplets(req) };
                case "error_correction":
                    return new JsonObject { ["item_list"] = new JsonArray(Segments(req).Select(s => (JsonNode)FindErrors(s.str)).ToArray()) };
                case "record_data":
                    return new JsonObject { ["module_name"] = (string)req["module_name"], ["score"] = (string)req["score"] };
                case "text_completion":
                    return new JsonObject { ["item_list"] = Completion(req) };
                case "k2s":
                    return new JsonObject { ["item_list"] = KeywordSentences(req) };
                case "k2w":
                    return new JsonObject { ["term_result_list"] = KeywordTerms(req) };
                case "cross_lang_ir":
                    return new JsonObject { ["item_list"] = CrossLang(req) };
                case "doc_search":
                    return new JsonObject { ["item_list"] = Docs(req) };
                case "cloud_ime":
                    return new JsonObject { ["item_list"] = Ime(req) };
                default:
                    throw new ArgumentException("unknown fn: " + fn);
            }
        }

        /// <summary>
        /// Only words found in these tables are ever swapped, offered as terms or translated; every
        /// other word passes through as it stands, where a real writing or translation service
        /// handles any word.
        /// </summary>
        private static readonly Dictionary<string, string> Synonyms = new Dictionary<string, string> {
            ["good"] = "fine", ["big"] = "large", ["small"] = "little", ["quick"] = "fast", ["begin"] = "start",
            ["help"] = "assist", ["show"] = "display", ["use"] = "employ", ["very"] = "really", ["important"] = "essential",
            ["make"] = "create", ["get"] = "obtain", ["think"] = "believe", ["many"] = "numerous", ["happy"] = "glad",
            ["非常"] = "十分", ["重要"] = "关键", ["开始"] = "着手", ["使用"] = "运用", ["帮助"] = "协助", ["很"] = "颇",
            ["美丽"] = "漂亮", ["认为"] = "觉得", ["因为"] = "由于", ["但是"] = "不过", ["所以"] = "因此", ["快"] = "迅速" };

        private static readonly Dictionary<string, string> Antonyms = new Dictionary<string, string> {
            ["good"] = "bad", ["big"] = "small", ["happy"] = "sad", ["begin"] = "end", ["many"] = "few",
            ["大"] = "小", ["快"] = "慢", ["好"] = "坏", ["开始"] = "结束", ["美丽"] = "丑陋" };

        private static readonly Dictionary<string, string> EnToZh = new Dictionary<string, string> {
            ["hello"] = "你好", ["world"] = "世界", ["good"] = "好", ["morning"] = "早上", ["thank"] = "谢谢", ["you"] = "你",
            ["i"] = "我", ["we"] = "我们", ["love"] = "爱", ["china"] = "中国", ["book"] = "书", ["cat"] = "猫", ["dog"] = "狗",
            ["is"] = "是", ["the"] = "这", ["a"] = "一个", ["and"] = "和", ["write"] = "写", ["text"] = "文本", ["new"] = "新",
            ["language"] = "语言", ["model"] = "模型", ["learning"] = "学习", ["student"] = "学生", ["teacher"] = "老师" };

        private static readonly Dictionary<string, string> ZhToEn = EnToZh.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);

        private static string Seg(JsonObject req, int index)
        {
            var segments = Segments(req);
            return index < segments.Count ? segments[index].str ?? "" : "";
        }

        /// <summary>The part of the first segment that its offset and len mark (the selection).</summary>
        private static string Span(JsonObject req)
        {
            JsonArray segments = (JsonArray)req["segment_list"];
            if (segments == null || segments.Count == 0)
                return "";
            string str = (string)segments[0]["str"] ?? "";
            int offset = Math.Min(str.Length, Math.Max(0, (int?)segments[0]["offset"] ?? 0));
            return str.Substring(offset, Math.Min(str.Length - offset, Math.Max(0, (int?)segments[0]["len"] ?? 0)));
        }

        private static List<(string str, string status, int type)> Segments(JsonObject req)
        {
            return ((JsonArray)req["segment_list"] ?? new JsonArray())
                .Select(s => ((string)s["str"], (string)s["status"], (int?)s["type"] ?? 0)).ToList();
        }

        private static bool IsZh(string text) { return text.Any(c => c >= 0x4e00 && c <= 0x9fff); }

        private static IEnumerable<string> Words(string text)
        {
            return Regex.Matches(text ?? "", @"[A-Za-z]+|[\u4e00-\u9fff]").Select(m => m.Value);
        }

        private static JsonArray Items(IEnumerable<string> texts, string type)
        {
            return new JsonArray(texts.Select((t, i) => (JsonNode)new JsonObject {
                ["rank"] = i, ["score"] = 1.0 / (i + 1), ["type"] = type, ["text"] = t }).ToArray());
        }

        /// <summary>Variants of a text: its words replaced by synonyms, and its clauses reordered.</summary>
        private static List<string> Rewrite(string text, int k)
        {
            List<string> variants = new List<string>();
            string replaced = Regex.Replace(text, string.Join("|", Synonyms.Keys.OrderByDescending(w => w.Length).Select(Regex.Escape)),
                m => Synonyms[m.Value.ToLowerInvariant()], RegexOptions.IgnoreCase);
            variants.Add(replaced);
            Match clause = Regex.Match(text, @"^(.+?)([,，;；])\s*(.+?)([.。!！?？]?)$");
            if (clause.Success)
                variants.Add(string.Format("{0}{1}{2}{3}{4}", clause.Groups[3].Value, clause.Groups[2].Value, IsZh(text) ? "" : " ",
                                           clause.Groups[1].Value, clause.Groups[4].Value));
            variants.Add(IsZh(text) ? "换句话说，" + replaced : "In other words, " + replaced);
            return variants.Where(v => v != text).Distinct().Take(k).ToList();
        }

        private static string Expand(string text, string prompt)
        {
            string longest = Words(text).OrderByDescending(w => w.Length).FirstOrDefault() ?? text;
            string tail = IsZh(text) ? string.Format("其中“{0}”尤其值得注意。", longest) : string.Format(" In particular, {0} deserves attention.", longest);
            return text.TrimEnd() + tail + (string.IsNullOrEmpty(prompt) ? "" : (IsZh(text) ? "（" + prompt + "）" : " (" + prompt + ")"));
        }

        private static readonly string[,] ClassicalPairs = { { "什么", "何" }, { "没有", "无" }, { "的", "之" }, { "是", "乃" },
            { "你", "汝" }, { "我", "吾" }, { "他", "彼" }, { "这", "此" } };

        private static string Classical(string text, bool to_classical)
        {
            for (int i = 0; i < ClassicalPairs.GetLength(0); ++i)
                text = to_classical ? text.Replace(ClassicalPairs[i, 0], ClassicalPairs[i, 1]) : text.Replace(ClassicalPairs[i, 1], ClassicalPairs[i, 0]);
            return text;
        }

        private static string Summarize(string text)
        {
            string[] sentences = Regex.Split(text.Trim(), @"(?<=[.。!！?？])\s*").Where(s => s.Length > 0).ToArray();
            if (sentences.Length > 1)
                return sentences[0];
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return words.Length > 1 ? string.Join(" ", words.Take((words.Length + 1) / 2)) + "…" : text.Substring(0, (text.Length + 1) / 2) + "…";
        }

        /// <summary>A text made of the prompt's words, or of the prefix's when there is no prompt.</summary>
        private static string Generate(JsonObject req)
        {
            string prompt = Segments(req).FirstOrDefault(s => s.status == null).str;
            if (string.IsNullOrWhiteSpace(prompt))
                prompt = Segments(req).FirstOrDefault(s => s.status == "editing").str ?? "";
            List<string> words = Words(prompt).ToList();
            if (IsZh(prompt))
                return string.Format("{0}。{1}", string.Concat(words), string.Concat(Enumerable.Reverse(words))) + "。";
            return string.Format("{0}. {1}.", string.Join(" ", words), string.Join(" ", Enumerable.Reverse(words)));
        }

        /// <summary>
        /// Poem and couplet lines are filled from this fixed pool, picked by a hash of the
        /// keywords, so the same request always gives the same lines.
        /// </summary>
        private const string PoemPool = "山水风月花春秋云江天雨夜歌人归心明清远长空来去年光声落高";

        private static int Hash(string s)
        {
            int h = 17;
            foreach (char c in s) h = unchecked(h * 31 + c);
            return h & 0x7fffffff;
        }

        private static string Line(char key, int len, int key_pos, int seed)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; ++i)
                sb.Append(i == key_pos ? key : PoemPool[(seed + i * 7) % PoemPool.Length]);
            return sb.ToString();
        }

        /// <summary>Acrostic poems: a line per keyword character, the character at the head, the body or anywhere.</summary>
        private static JsonArray Poetry(JsonObject req)
        {
            int len = (int?)req["len"] ?? -1;
            var segments = Segments(req);
            string keys = string.Concat(segments.Select(s => s.str));
            int hit_type = segments.Count > 0 ? segments[0].type : 1;
            JsonArray poems = new JsonArray();
            for (int p = 0; p < 3; ++p)
            {
                int n = len > 0 ? len : (Hash(keys) + p) % 2 == 0 ? 5 : 7;
                JsonArray lines = new JsonArray();
                for (int i = 0; i < keys.Length; ++i)
                {
                    int seed = Hash(keys + p + i);
                    int key_pos = hit_type == 1 ? 0 : hit_type == 2 ? n / 2 : seed % n;
                    lines.Add(Line(keys[i], n, key_pos, seed) + (i % 2 == 0 ? "，" : "。"));
                }
                poems.Add(new JsonObject { ["sentences"] = lines });
            }
            return poems;
        }

        private static readonly Dictionary<char, char> Traditional = new Dictionary<char, char> {
            ['风'] = '風', ['云'] = '雲', ['归'] = '歸', ['门'] = '門', ['华'] = '華', ['东'] = '東', ['龙'] = '龍', ['马'] = '馬',
            ['书'] = '書', ['长'] = '長', ['乐'] = '樂', ['万'] = '萬', ['开'] = '開', ['岁'] = '歲', ['财'] = '財', ['声'] = '聲', ['远'] = '遠', ['来'] = '來' };

        /// <summary>Acrostic couplets: the upper line starts with the first keyword character, the lower with the second.</summary>
        private static JsonArray Couplets(JsonObject req)
        {
            int len = (int?)req["len"] ?? -1;
            JsonArray list = new JsonArray();
            foreach (var segment in Segments(req).Where(s => !string.IsNullOrEmpty(s.str)))
            {
                string key = segment.str.Length > 1 ? segment.str : segment.str + segment.str;
                int n = len > 0 ? len : 7, seed = Hash(key);
                string upper = Line(key[0], n, 0, seed), lower = Line(key[1], n, 0, seed + 3);
                string scroll = Line(key[0], 4, 0, seed + 5);
                Func<string, string> complex = s => new string(s.Select(c => Traditional.TryGetValue(c, out char t) ? t : c).ToArray());
                list.Add(new JsonObject {
                    ["simplified"] = new JsonObject { ["top_scroll"] = scroll, ["content"] = new JsonArray(upper, lower) },
                    ["complex"] = new JsonObject { ["top_scroll"] = complex(scroll), ["content"] = new JsonArray(complex(upper), complex(lower)) } });
            }
            return list;
        }

        // error actions, as the client's ErrorActionType numbers them
        private const int ReplaceAction = 1, DeleteAction = 3;

        /// <summary>Doubled words are errors (delete the second); a lower-case sentence start or "i" is a warning (replace).</summary>
        private static JsonArray FindErrors(string sentence)
        {
            JsonArray items = new JsonArray();
            foreach (Match m in Regex.Matches(sentence, @"\b([A-Za-z]+)(\s+)\1\b|([的了是在])\3", RegexOptions.IgnoreCase))
            {
                int offset = m.Groups[1].Success ? m.Groups[2].Index : m.Index + 1;
                int len = m.Index + m.Length - offset;
                items.Add(Error(sentence, offset, len, 0, DeleteAction, null, "重复的词", "Repeated word"));
            }
            foreach (Match m in Regex.Matches(sentence, @"(?:^|[.!?]\s+)([a-z])|\b(i)\b"))
            {
                Group g = m.Groups[1].Success ? m.Groups[1] : m.Groups[2];
                items.Add(Error(sentence, g.Index, 1, 1, ReplaceAction, g.Value.ToUpperInvariant(), "应为大写字母", "Should be upper case"));
            }
            return items;
        }

        private static JsonObject Error(string sentence, int offset, int len, int level, int action, string target, string zh, string en)
        {
            return new JsonObject {
                ["source"] = new JsonObject { ["offset"] = offset, ["len"] = len, ["str"] = sentence.Substring(offset, len) },
                ["types"] = new JsonArray(level, action),
                ["target_list"] = target == null ? new JsonArray() : new JsonArray(new JsonObject { ["str"] = target }),
                ["score"] = 0.9, ["description_zh"] = zh, ["description_en"] = en };
        }

        /// <summary>Where each word stands first, sorted by start: (start, end) pairs, or (start, length) ones as document titles are read.</summary>
        private static JsonArray Highlight(string text, IEnumerable<string> words, bool is_length = false)
        {
            JsonArray highlights = new JsonArray();
            foreach (var hit in words.Distinct().Select(w => (at: text.IndexOf(w, StringComparison.OrdinalIgnoreCase), len: w.Length))
                                     .Where(h => h.at >= 0).OrderBy(h => h.at))
                highlights.Add(new JsonArray(hit.at, is_length ? hit.len : hit.at + hit.len));
            return highlights;
        }

        /// <summary>Continuations of the text before the caret, made of its own last words.</summary>
        private static JsonArray Completion(JsonObject req)
        {
            string editing = Segments(req).FirstOrDefault(s => s.status == "editing").str ?? "";
            int k = (int?)req["k"] ?? 10, len = (int?)req["len"] ?? 30;
            List<string> words = Words(editing).ToList();
            JsonArray items = new JsonArray();
            if (words.Count == 0)
                return items;
            string tail = words.Count > 0 ? words[words.Count - 1] : "";
            for (int i = 0; i < Math.Min(k, words.Count); ++i)
            {
                string next = words[words.Count - 1 - i];
                string completion = IsZh(editing) ? next : " " + next;
                string text = (tail + completion).Substring(0, Math.Min(tail.Length + completion.Length, tail.Length + len));
                items.Add(new JsonObject { ["text"] = text, ["prefix_pos"] = new JsonArray(0, tail.Length) });
            }
            return items;
        }

        /// <summary>
        /// Sentences with the keywords, in the target language the request names (known words are
        /// translated); style "generation" makes new sentences, and none is longer than len (an
        /// English one ends at a word boundary).
        /// </summary>
        private static JsonArray KeywordSentences(JsonObject req)
        {
            bool zh = (string)req["target_lang"] != "en";
            Dictionary<string, string> dictionary = zh ? EnToZh : ZhToEn;
            List<string> keys = Segments(req).Select(s => dictionary.TryGetValue(s.str.ToLowerInvariant(), out string word) ? word : s.str).ToList();
            int len = (int?)req["len"] ?? 60;
            string[] patterns = (string)req["header"]?["style"] == "generation"
                ? (zh ? new[] { "我们从{0}写起。", "{0}让文字更加生动。" } : new[] { "Let us write about {0}.", "{0} makes the text vivid." })
                : (zh ? new[] { "{0}是我们关注的重点。", "关于{0}，已有许多研究。", "{0}和生活息息相关。" }
                      : new[] { "{0} is what we focus on.", "Much has been written about {0}.", "{0} matters in everyday life." });
            string joined = string.Join(zh ? "与" : " and ", keys);
            return new JsonArray(patterns.Select(p => string.Format(p, joined)).Select(t => Cut(t, len, zh)).Select(t => (JsonNode)new JsonObject {
                ["text"] = t, ["highlights"] = Highlight(t, keys),
                ["source"] = new JsonObject { ["domain"] = "127.0.0.1", ["title"] = joined, ["url"] = "" } }).ToArray());
        }

        private static string Cut(string text, int len, bool zh)
        {
            if (text.Length <= len)
                return text;
            int end = len;
            if (!zh && len > 0 && char.IsLetterOrDigit(text[len - 1]) && char.IsLetterOrDigit(text[len]))
            {
                int space = text.LastIndexOf(' ', len);
                end = (space > 0) ? space : len;
            }
            return text.Substring(0, end).TrimEnd();
        }

        private static JsonArray KeywordTerms(JsonObject req)
        {
            JsonArray results = new JsonArray();
            foreach (string key in Segments(req).Select(s => s.str))
            {
                string lower = key.ToLowerInvariant();
                void Add(string label, Dictionary<string, string> table)
                {
                    if (table.TryGetValue(lower, out string term))
                        results.Add(new JsonObject { ["label"] = label, ["score"] = 1.0, ["item_list"] = new JsonArray(
                            new JsonObject { ["text"] = term, ["alt_text"] = key, ["ext_text"] = "", ["score"] = 1.0 }) });
                }
                Add("r.sim", Synonyms);
                Add("r.antonymy", Antonyms);
                Add(IsZh(key) ? "r.trans.zh2en" : "r.trans.en2zh", IsZh(key) ? ZhToEn : EnToZh);
            }
            return results;
        }

        private static JsonArray CrossLang(JsonObject req)
        {
            string query = string.Concat(Segments(req).Select(s => s.str));
            string zh = Translate(query, "zh"), en = Translate(query, "en");
            return new JsonArray(new JsonObject {
                ["en_text"] = new JsonObject { ["str"] = en, ["highlights"] = new JsonArray() },
                ["zh_text"] = new JsonObject { ["str"] = zh, ["highlights"] = new JsonArray() } });
        }

        private static JsonArray Docs(JsonObject req)
        {
            List<string> keys = Segments(req).Select(s => s.str).ToList();
            JsonArray docs = new JsonArray();
            for (int i = 0; i < keys.Count; ++i)
            {
                string title = string.Format("A study of {0}", string.Join(" and ", keys.Skip(i).Concat(keys.Take(i))));
                docs.Add(new JsonObject {
                    ["url"] = "", ["domain"] = "127.0.0.1",
                    ["title"] = new JsonObject { ["str"] = title, ["highlights"] = Highlight(title, keys, true) },
                    ["author_list"] = string.Join(" ", keys.Select(k => char.ToUpperInvariant(k[0]) + ". Author")),
                    ["year"] = 2000 + Hash(title) % 26, ["abstract_en"] = title + ".", ["score"] = 1.0 / (i + 1) });
            }
            return docs;
        }

        private static readonly Dictionary<string, string> Pinyin = new Dictionary<string, string> {
            ["beijing"] = "北京", ["zhongguo"] = "中国", ["nihao"] = "你好", ["women"] = "我们", ["ni"] = "你", ["hao"] = "好",
            ["wo"] = "我", ["men"] = "们", ["zhong"] = "中", ["guo"] = "国", ["ren"] = "人", ["bei"] = "北", ["jing"] = "京",
            ["shi"] = "是", ["de"] = "的", ["da"] = "大", ["xue"] = "学", ["sheng"] = "生", ["wen"] = "文", ["zi"] = "字" };

        private static readonly string[] EnglishWords = { "the", "there", "their", "writing", "written", "word", "world", "work", "editor", "edit", "effect", "effort" };

        /// <summary>
        /// Chinese: candidates for the pinyin from the session's position on, each carrying that
        /// input in source_str: its known prefixes, longest first (a candidate that converts only
        /// the first part ends its ext_str with the rest of the pinyin), then the syllables that the
        /// input is the start of. English: words that complete the letters before the caret.
        /// </summary>
        private static JsonArray Ime(JsonObject req)
        {
            JsonArray items = new JsonArray();
            JsonNode session = req["session"];
            string pinyin = (string)session?["pinyin"];
            if (!string.IsNullOrEmpty(pinyin))
            {
                string input = pinyin.Substring(Math.Min(pinyin.Length, (int?)session["pos"] ?? 0));
                double score = 1.0;
                var prefixes = Pinyin.Where(p => input.StartsWith(p.Key)).OrderByDescending(p => p.Key.Length);
                var completions = Pinyin.Where(p => p.Key.Length > input.Length && p.Key.StartsWith(input)).OrderBy(p => p.Key.Length);
                foreach (var entry in prefixes.Concat(completions))
                {
                    string rest = input.Length > entry.Key.Length ? input.Substring(entry.Key.Length) : "";
                    items.Add(new JsonObject { ["text"] = entry.Value, ["ext_str"] = entry.Value + rest, ["source_str"] = input, ["score"] = score });
                    score /= 2;
                }
                return items;
            }
            string editing = Segments(req).FirstOrDefault(s => s.status == "editing").str ?? "";
            string typed = Regex.Match(editing, "[A-Za-z]+$").Value;
            foreach (string word in EnglishWords.Where(w => typed.Length > 0 && w.StartsWith(typed, StringComparison.OrdinalIgnoreCase) && w.Length > typed.Length))
                items.Add(new JsonObject { ["text"] = word, ["source_str"] = typed, ["score"] = 1.0 / word.Length });
            return items;
        }

        // ------------------------------------------------------------------ language analysis

        private static JsonObject Nlu(JsonObject req)
        {
            string str = (string)req["str"] ?? "";
            // restore case: sentence starts and the pronoun "i" become upper case
            string norm = Regex.Replace(str, @"(^|[.!?]\s+)([a-z])|\bi\b", m => m.Value.ToUpperInvariant());
            return new JsonObject { ["norm_str"] = norm };
        }

        // ------------------------------------------------------------------ translation

        private static JsonObject Translation(JsonObject req)
        {
            string text = (string)req["source"]?["text_block"] ?? "";
            string target = (string)req["target"]?["lang"] ?? "en";
            return new JsonObject { ["auto_translation"] = string.Join("\n", text.Split('\n').Select(line => Translate(line, target))) };
        }

        /// <summary>Word by word through a small dictionary, marked with the target language; unknown words stay.</summary>
        private static string Translate(string line, string target)
        {
            if (target == "zh")
                return "[zh] " + Regex.Replace(line, "[A-Za-z]+", m => EnToZh.TryGetValue(m.Value.ToLowerInvariant(), out string zh) ? zh : m.Value);
            return "[" + target + "] " + Regex.Replace(line, @"[\u4e00-\u9fff]+", m =>
            {
                List<string> words = new List<string>();
                for (int i = 0; i < m.Value.Length;)
                {
                    string word = ZhToEn.Keys.Where(w => string.CompareOrdinal(m.Value, i, w, 0, w.Length) == 0).OrderByDescending(w => w.Length).FirstOrDefault();
                    words.Add(word != null ? ZhToEn[word] : m.Value[i].ToString());
                    i += word != null ? word.Length : 1;
                }
                return string.Join(" ", words);
            });
        }
    }
}
