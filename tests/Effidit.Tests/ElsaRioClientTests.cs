/*
 * Drives the writing assistant's client against the HTTP services at the fixture's Url, one test
 * per kind of job: polishing, error correction, poetry and couplets, translation and case
 * restoring, streamed article generation, keyword lookups, completion, cloud IME with its cache
 * and learned choices, reports, and a service that cannot be reached. Jobs that the program runs
 * on worker threads go through Run, which pushes one request into a fresh StdTaskTable, lets
 * ProcessElsarioRequest handle it and pops the parsed response. The other jobs call the client's
 * methods directly and get their result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Effidit.Tests
{
    /// <summary>The writing assistant's client jobs against the stand-in services.</summary>
    public class ElsaRioClientTests : IClassFixture<ServicesFixture>
    {
        /// <summary>
        /// One client per test class instance, built from the shared fixture's Url; xUnit creates
        /// the fixture once for all tests in the class.
        /// </summary>
        private readonly ElsaRioClient client_;

        public ElsaRioClientTests(ServicesFixture services)
        {
            client_ = ServicesFixture.Client(services.Url);
        }

        /// <summary>Runs one request through a worker loop of the client, as the program's threads do.</summary>
        private TaskResponse Run(StdTaskRequest req, ElsarioResponseType res_type)
        {
            // A fresh table per call means the popped response belongs to this request; res_type
            // tells ProcessElsarioRequest which response class to parse, and the new queue's
            // messages are dropped.
            StdTaskTable table = new StdTaskTable();
            table.PushRequest(req);
            client_.ProcessElsarioRequest(table, res_type, new MessageQueue());
            return table.PopResponse();
        }

        [Fact]
        public void PolishingReturnsRewritesAndExpansions()
        {
            // the selection inside its context is what gets rewritten
            Segment seg = new Segment { str = "Note. This is a very good idea, we begin today.", offset = 6, len = 41 };
            // Worked numbers: "Note. " is 6 characters and the sentence after it is 41, so offset
            // 6 and length 41 select exactly the second sentence and leave the first as context.
            TextPolishResponseEx res = client_.ProcessPolishingRequest(new TextPolishingArgs { seg = seg, type_id = PolishingTypeId.StdRewriting, is_from_main_editor = true });
            Assert.Null(res.error_message);
            Assert.Contains(res.res.rewriting_list, item => item.text == "This is a really fine idea, we start today.");
            // One rewrite swaps the two clauses of the selection.
            Assert.Contains(res.res.rewriting_list, item => item.text.StartsWith("we begin today, This is"));
            Assert.Single(res.res.expand_list);

            // With is_from_main_editor false and the Expansion type, only the expansion list is
            // filled.
            TextPolishResponseEx panel = client_.ProcessPolishingRequest(new TextPolishingArgs { seg = seg, type_id = PolishingTypeId.Expansion, is_from_main_editor = false });
            Assert.Equal(0, panel.res.RewritingCount());
            Assert.Equal(1, panel.res.ExpansionCount());

            // Offset defaults to 0 and length 9 covers all of "One. Two.", whose summary is its
            // first sentence.
            TextPolishResponseEx summary = client_.ProcessPolishingRequest(new TextPolishingArgs { seg = new Segment { str = "One. Two.", len = 9 }, type_id = PolishingTypeId.Summarization });
            Assert.Equal("One.", summary.res.rewriting_list[0].text);

            // classical conversion is skipped on the client for text that is not Chinese
            TextPolishResponseEx skipped = client_.ProcessPolishingRequest(new TextPolishingArgs { seg = seg, type_id = PolishingTypeId.ToClassicalZh, is_from_main_editor = true });
            // A skip is told apart from a failure by both fields being null; an unreachable
            // service sets error_message instead, as the last test shows.
            Assert.Null(skipped.res);
            Assert.Null(skipped.error_message);
        }

        [Fact]
        public void ErrorCorrectionFindsErrorsPerSentence()
        {
            List<string> sentences = new List<string> { "we saw the the cat.", "All fine." };
            // The request names the service function in fn; ErrorDetection makes the worker parse
            // the reply as an ErrorCorrectionResponse.
            TaskResponse res = Run(new StdTaskRequest { fn = "error_correction", text_list = sentences }, ElsarioResponseType.ErrorDetection);
            TextErrorTable table = new TextErrorTable();
            // Add returns 2 for the two sentences and stores their errors under each sentence's
            // TextKey.
            Assert.Equal(2, table.Add(sentences, (ErrorCorrectionResponse)res.response));

            List<ErrorItem> errors = table.Find(StringUtil.TextKey(sentences[0])).error_list;
            ErrorItem delete = errors.Single(e => e.GetActionType() == (int)ErrorActionType.DeleteAction);
            // Error positions are offsets into the sentence: the deletion covers the repeated "
            // the", and the replacement at offset 0 capitalizes "w" to "W".
            Assert.Equal(" the", sentences[0].Substring(delete.pos.offset, delete.pos.len));
            ErrorItem replace = errors.Single(e => e.GetActionType() == (int)ErrorActionType.ReplaceAction);
            Assert.Equal(0, replace.pos.offset);
            Assert.Equal("W", replace.GetTargetString());
            // A sentence with no errors is still stored, with a null error list.
            Assert.Null(table.Find(StringUtil.TextKey(sentences[1])).error_list);
        }

        [Fact]
        public void PoetryAndCoupletsAreBuiltFromTheKeywords()
        {
            // Each poem line starts with the next character of the keyword 春风, one line per
            // character.
            PoetryConfiguration config = new PoetryConfiguration { len = 5, hit_type = 1 };
            TaskResponse poetry = Run(new StdTaskRequest { fn = "poetry", text_list = new List<string> { "春风" }, poetry_config = config }, ElsarioResponseType.Poetry);
            Poem poem = ((PoetryResponse)poetry.response).item_list[0];
            Assert.Equal(2, poem.sentences.Count);
            Assert.StartsWith("春", poem.sentences[0]);
            Assert.StartsWith("风", poem.sentences[1]);
            Assert.Equal(6, poem.sentences[0].Length);

            TaskResponse couplet = Run(new StdTaskRequest { fn = "couplet", text_list = new List<string> { "春风得意" }, poetry_config = new PoetryConfiguration { len = 7, hit_type = 1 } }, ElsarioResponseType.Couplet);
            Couplet first = ((CoupletResponse)couplet.response).item_list[0];
            // A couplet comes in simplified and complex forms, and in both the lines follow the
            // keyword's characters, the complex one writing 風.
            Assert.StartsWith("春", first.simplified.content[0]);
            Assert.StartsWith("风", first.simplified.content[1]);
            Assert.StartsWith("風", first.complex.content[1]);
        }

        [Fact]
        public void TranslationAndRestoreCase()
        {
            // Each input line is translated on its own and the line break is kept, while
            // source_text echoes the input.
            AutoTranslationResponse zh = client_.AutoTranslation("hello world\ngood morning", "en", "zh");
            Assert.Equal("hello world\ngood morning", zh.source_text);
            Assert.Equal("[zh] 你好 世界\n[zh] 好 早上", zh.auto_translation);
            Assert.Equal("[en] hello world", client_.AutoTranslation("你好世界", "zh", "en").auto_translation);

            // Restoring case capitalizes each sentence start and the lone pronoun "i".
            Assert.Equal("Hello, I am here. It works.", client_.ProcessRestoreCaseRequest("hello, i am here. it works."));
        }

        [Fact]
        public void StreamedGenerationArrivesInChunks()
        {
            ArticleResult result = new ArticleResult();
            // GenerateArticle returns only after the stream ends, as HasAllChunks shows; the
            // chunks are then taken from result one by one.
            Assert.True(client_.GenerateArticle(result, "prompt_generation", "write about spring rain", "prefix"));
            Assert.True(result.HasAllChunks());
            Assert.Equal(ArticleResult.ErrorType.Succ, result.GetErrorType());
            StringBuilder text = new StringBuilder();
            int count = 0;
            // The increment runs after each body, so count ends as the number of chunks taken.
            for (ArticleResultChunk chunk = result.NextChunk(); chunk != null; chunk = result.NextChunk(), ++count)
            {
                text.Append(chunk.chunk);
            }
            Assert.True(count > 1);
            // The joined chunks equal the prompt followed by its words in reverse, so no chunk is
            // lost or repeated.
            Assert.Equal("write about spring rain. rain spring about write.", text.ToString());

            // chunks longer than the client's 4096-byte buffer, the last one too, are read whole
            string word = new string('a', 5000);
            ArticleResult long_result = new ArticleResult();
            // Running on another task with a 30-second wait turns a hanging stream reader into a
            // failed assertion instead of a stuck test run.
            Task<bool> run = Task.Run(() => client_.GenerateArticle(long_result, "prompt_generation", word, ""));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the stream reader hangs");
            Assert.True(run.Result);
            Assert.Equal(ArticleResult.ErrorType.Succ, long_result.GetErrorType());
            // The first chunk holds all 5000 letters; TrimEnd drops the dots the generated text
            // ends with.
            Assert.Equal(word, long_result.NextChunk().chunk.TrimEnd('.'));
        }

        [Fact]
        public void KeywordRequestsAreParsedByKind()
        {
            // k2w replies with labelled term groups, here "r.sim" and "r.trans.en2zh", parsed as a
            // TextGraphResponse.
            TaskResponse words = Run(new StdTaskRequest { fn = "k2w", keyword_array = new[] { "good" } }, ElsarioResponseType.TextGraph);
            TextGraphResponse graph = Assert.IsType<TextGraphResponse>(words.response);
            Assert.Contains(graph.term_result_list, t => t.label == "r.sim" && t.item_list[0].text == "fine");
            Assert.Contains(graph.term_result_list, t => t.label == "r.trans.en2zh" && t.item_list[0].text == "好");

            TaskResponse docs = Run(new StdTaskRequest { fn = "doc_search", keyword_array = new[] { "rain", "soil" } }, ElsarioResponseType.DocSearch);
            DocResultItem doc = Assert.IsType<DocSearchResponse>(docs.response).item_list[0];
            Assert.Equal("A study of rain and soil", doc.title.str);
            Assert.Equal(new List<int> { 11, 4 }, doc.title.highlights[0]);

            TaskResponse sentences = Run(new StdTaskRequest { fn = "k2s", keyword_array = new[] { "rain" }, target_lang = "en", len = 60 }, ElsarioResponseType.TextCompletion);
            Assert.All(Assert.IsType<TextCompletionResponse>(sentences.response).item_list, item => Assert.Contains("rain", item.text));

            // the AI-generation tab's style and the length option reach the service
            TaskResponse generated = Run(new StdTaskRequest { fn = "k2s", keyword_array = new[] { "书" }, target_lang = "en", style = "generation", len = 20 }, ElsarioResponseType.TextCompletion);
            Assert.Equal("Let us write about", Assert.IsType<TextCompletionResponse>(generated.response).item_list[0].text);
        }

        [Fact]
        public void CompletionOfTheTextBeforeTheCaretAndAcrossLanguages()
        {
            TextPiece piece = new TextPiece { Str = "rain falls on the soil" };
            piece.Selection.Start = piece.Str.Length;
            // Selection.Start at the end of the string puts the caret after the whole text, so
            // with is_prefix the text before it is what gets completed.
            TaskResponse done = Run(new StdTaskRequest { fn = "text_completion", text_piece = piece, is_ir = true, is_prefix = true }, ElsarioResponseType.TextCompletion);
            List<TextCompletionResItem> items = Assert.IsType<TextCompletionResponse>(done.response).item_list;
            Assert.Equal("soil the", items[1].text);

            TextPiece zh = new TextPiece { Str = "好" };
            zh.Selection.Start = 1;
            // is_ir and is_cross_lang together make the worker return a CrossLangIrResponse,
            // though the response type asked for is still TextCompletion.
            TaskResponse cross = Run(new StdTaskRequest { fn = "cross_lang_ir", text_piece = zh, is_ir = true, is_cross_lang = true }, ElsarioResponseType.TextCompletion);
            CrossLangIrResItem item = Assert.IsType<CrossLangIrResponse>(cross.response).item_list.Single();
            Assert.Contains("good", item.en_text.str);
        }

        [Fact]
        public void CloudImeCandidatesAreCachedAndLearned()
        {
            TextPiece piece = new TextPiece { Str = "nihao" };
            piece.Selection.Length = 5;
            StdTaskRequest req = new StdTaskRequest { fn = "cloud_ime", text_piece = piece, ime_session = new ImeSession { pinyin = "nihao" } };
            // The Unknown response type still yields a StdResponse for cloud_ime, with the
            // candidates in the service's order.
            StdResponse res = Assert.IsType<StdResponse>(Run(req, ElsarioResponseType.Unknown).response);
            Assert.Equal(new[] { "你好", "你" }, res.item_list.Select(i => i.text));

            // one letter already has candidates: the syllables it starts
            StdTaskRequest letter = new StdTaskRequest { fn = "cloud_ime", text_piece = piece, ime_session = new ImeSession { pinyin = "b" } };
            Assert.Contains("北", Assert.IsType<StdResponse>(Run(letter, ElsarioResponseType.Unknown).response).item_list.Select(i => i.text));
            // after 北京 is chosen from "beijingren", the rest of the pinyin is answered
            StdTaskRequest rest = new StdTaskRequest { fn = "cloud_ime", text_piece = piece, ime_session = new ImeSession { pinyin = "beijingren", pos = 7, word_prefix = "北京" } };
            StdResponseItem ren = Assert.IsType<StdResponse>(Run(rest, ElsarioResponseType.Unknown).response).item_list[0];
            Assert.Equal("人", ren.text);
            Assert.Equal("ren", ren.InputStr);

            ElsaRioData data = new ElsaRioData();
            // The cache hands back the response object itself for one minute and matches the
            // pinyin whole, so "ni" finds nothing.
            data.AddImeToCache("nihao", res, TimeSpan.FromMinutes(1));
            Assert.Same(res, data.GetCachedImeResponse("nihao"));
            Assert.Null(data.GetCachedImeResponse("ni"));

            // a phrase chosen three times for the pinyin comes first
            ImeAdjustmentData learned = new ImeAdjustmentData(true);
            AutoSuggestionData suggestions = new AutoSuggestionData();
            learned.Add("nihao", "拟好", false);
            // SetItems merges the service candidates with the learned choices: one choice places
            // 拟好 after the top candidate, and three move it ahead of all.
            suggestions.SetItems(res.item_list, piece, learned);
            Assert.Equal(new[] { "你好", "拟好", "你" }, suggestions.Items.Select(i => i.text));
            learned.Add("nihao", "拟好", false);
            learned.Add("nihao", "拟好", false);
            suggestions.SetItems(res.item_list, piece, learned);
            Assert.Equal("拟好", suggestions.Items[0].text);
            Assert.True(suggestions.Items[0].is_adjusted);
            // so choosing it replaces the pinyin it was learned for
            Assert.Equal("nihao", suggestions.Items[0].InputStr);

            // the punctuation keys' symbols ship beside the program
            Dictionary<char, List<SymbolImeItem>> symbols = new ElsaRioData().LoadSymbolData(System.IO.Path.Combine(AppContext.BaseDirectory, "private", "ime_symbol.txt"));
            Assert.Equal("，", symbols[','][0].str);
            Assert.Equal(new[] { "“", "”" }, symbols['"'].Select(s => s.str));
        }

        [Fact]
        public void ReportsAreAnswered()
        {
            StdTaskTable table = new StdTaskTable();
            MessageQueue queue = new MessageQueue();
            table.PushRequest(new StdTaskRequest { fn = "record_data", style = "prompt_generation", prompt = "p", text_list = new List<string> { "prefix", "result" }, len = 4 });
            // ProcessElsarioReport takes the pending request and writes one log line to the queue,
            // naming fn, the style as module, and the return code.
            client_.ProcessElsarioReport(table, queue);
            string log = queue.ToList().Single();
            Assert.StartsWith("Fn: record_data, module: prompt_generation, ret_code: 0", log);

            // a cleared table holds no request, one that carries only a prompt neither
            table.PushRequest(new StdTaskRequest { fn = "record_data", prompt = "p" });
            table.Clear();
            Assert.Null(table.PopLatestRequest());
        }

        [Fact]
        public void AnUnreachableServiceGivesEmptyResultsWithoutThrowing()
        {
            // Nothing answers at this address, and each method reports the failure its own way: an
            // empty string, an error message, null, or false with a Connection error type.
            ElsaRioClient offline = ServicesFixture.Client("http://127.0.0.1:9/");
            Assert.Equal("", offline.ProcessPoetryRequest(new List<string> { "春" }, new PoetryConfiguration()));
            Assert.Equal("Empty response.", offline.ProcessPolishingRequest(new TextPolishingArgs { seg = new Segment { str = "x" } }).error_message);
            Assert.Null(offline.AutoTranslation("hello", "en", "zh"));
            Assert.Null(offline.ProcessRestoreCaseRequest("hello"));
            ArticleResult result = new ArticleResult();
            Assert.False(offline.GenerateArticle(result, "prompt_generation", "p", ""));
            Assert.Equal(ArticleResult.ErrorType.Connection, result.GetErrorType());
        }
    }
}
