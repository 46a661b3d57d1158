/*
 * Builds JSON requests for a remote writing-assistant service, posts them over HTTP and turns the
 * replies into typed response objects. Init sets the endpoint URLs and stores the Preferences
 * whose uuid nearly every request carries, so it must run before any request method. The
 * worker-facing Process methods pop the latest request from a StdTaskTable, may wait out its delay
 * while newer requests replace it, and call a request builder. They then deserialize the reply
 * according to the response type, push a TaskResponse back to the table and log timing to a
 * MessageQueue. Builders place text into Segment lists, many signed with BuildCheckingCode; plain
 * calls share WebClientEx instances locked per call, while article generation reads a chunked JSON
 * stream through HttpWebRequest.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System;
using Newtonsoft.Json;

namespace Effidit
{
    //
    //  The main part of the VS Client API
    //
    public class ElsaRioClient
    {
        /// <summary>
        /// A non-empty server_url replaces the default general endpoint, but a non-empty
        /// pref.services_url then overrides it and rebuilds all three endpoints from one base. pref
        /// is stored even when null; the request methods read pref_.uuid, so they need a non-null
        /// pref. Always returns true.
        /// </summary>
        public bool Init(string server_url = null, Preferences pref = null)
        {
            if (!string.IsNullOrEmpty(server_url))
            {
                server_url_ = server_url;
            }
            pref_ = pref;
            string services_url = pref != null ? pref.services_url : null;
            if (!string.IsNullOrEmpty(services_url))
            {
                // Trimming the trailing slash keeps the joins single-slashed: a services_url of
                // "B/" becomes "B", giving "B/api/", "B/nlu/api/" and "B/api/imt".
                string base_url = services_url.TrimEnd('/');
                server_url_ = base_url + "/api/";
                texsmart_server_url_ = base_url + "/nlu/api/";
                transmart_service_url_ = base_url + "/api/imt";
            }

            return true;
        }

        /// <summary>
        /// Hashes of the three inputs, each with its own fixed seed, are summed to pick a start
        /// index into prime_array. The entries at that index and the next two, wrapping around,
        /// then seed a second hash of each input, and those three hashes are OR-ed together.
        /// Example: with 8 entries, a sum of 22 gives offset 22 % 8 = 6, so the seeds are the
        /// entries at 6, 7 and 0. The sum is uint arithmetic, so in the default unchecked context
        /// it wraps on overflow instead of throwing.
        /// </summary>
        public string BuildCheckingCode(string fn, string query, string uuid)
        {
            uint arraySize = (uint)prime_array.Length;

            int offset = (int)((StringUtil.HashCodeUInt32(fn, 383) 
                + StringUtil.HashCodeUInt32(query, 691)
                + StringUtil.HashCodeUInt32(uuid, 997)) % arraySize);

            uint checkingCode = StringUtil.HashCodeUInt32(fn, prime_array[offset]);
            checkingCode |= StringUtil.HashCodeUInt32(query, prime_array[(offset + 1) % arraySize]);
            checkingCode |= StringUtil.HashCodeUInt32(uuid, prime_array[(offset + 2) % arraySize]);
            
            //避免符号为负数
            checkingCode &= ~0xC0000000;

            // After the mask at most 30 bits remain, so the number after the "X" has at most ten
            // digits and never exceeds 1073741823.
            return string.Format("X{0}", checkingCode);
        }

        /// <summary>
        /// Performs one worker step for streamed generation. An empty table leads to a 1 ms sleep
        /// and a return, so a polling loop calling this does not spin. The result goes into the
        /// ArticleResult, not back into the task table. A request without a text piece is sent with
        /// an empty prefix.
        /// </summary>
        public void ProcessStreamingTextGenRequest(ArticleResult result, StdTaskTable task_table, ElsarioResponseType res_type, MessageQueue message_queue)
        {
            StdTaskRequest req = task_table.PopLatestRequest();
            if (req == null)
            {
                Thread.Sleep(1);
                return;
            }
            string prefix = req.text_piece != null ? req.text_piece.Str : "";
            GenerateArticle(result, req.fn, req.prompt, prefix);
        }

        public void ProcessTexSmartRequest(StdTaskTable task_table, ElsarioResponseType res_type, MessageQueue message_queue)
        {
            StdTaskRequest req = task_table.PopLatestRequest();
            if (req == null)
            {
                Thread.Sleep(1);
                return;
            }

            // Debounce: while the current request carries a delay, sleep that long and then take a
            // newer request if one was queued meanwhile, waiting out its own delay in turn. The
            // loop ends when nothing newer arrived or the newest request has a delay of 0, so a
            // burst of edits sends only the last one.
            while (req.delay > 0)
            {
                Thread.Sleep(req.delay);
                // update
                StdTaskRequest new_req = task_table.PopLatestRequest();

                if (new_req != null)
                {
                    req = new_req;
                }
                else
                {
                    break;
                }
            }

            // The clock starts after the debounce wait, so end2end_time_cost covers only the
            // service call.
            DateTime t1 = DateTime.Now;

            

            // Missing or empty text returns without pushing any response, so the consumer gets no
            // reply for this request.
            if (req.text_piece == null || req.text_piece.Str.Length <= 0)
            {
                return;
            }

            TextHit sel = req.text_piece.Selection;
            string str = req.text_piece.Str;

            TexSmartResponse response = null;
            // TextNorm asks only for normalization; every other type also turns on word
            // segmentation, POS tagging and NER in ProcessNluRequest.
            if (res_type == ElsarioResponseType.TextNorm)
            {
                response = ProcessNluRequest(str, true);
            }
            else
            {
                response = ProcessNluRequest(str, false);
            }

            TaskResponse task_res = new TaskResponse();
            task_res.request = req;
            task_res.response = response;
            // ProcessNluRequest returns null when the call or the parse failed. The TaskResponse
            // is still pushed, with time_cost left at its default.
            if (response != null)
            {
                task_res.time_cost = response.header.time_cost_ms;
            }

            DateTime t2 = DateTime.Now;
            task_res.end2end_time_cost = (int)(t2.Subtract(t1).TotalMilliseconds);

            task_table.PushResponse(task_res);
        }

        /// <summary>
        /// Sends a feedback report built from a popped request. The result is only logged to
        /// message_queue and is never pushed back to task_table. As in the other workers, an empty
        /// table causes a 1 ms sleep.
        /// </summary>
        public void ProcessElsarioReport(StdTaskTable task_table, MessageQueue message_queue)
        {
            StdTaskRequest req = task_table.PopLatestRequest();

            if (req == null)
            {
                Thread.Sleep(1);
                return;
            }

            DateTime t1 = DateTime.Now;

            string res_str = null;

            // req.style must be non-null here, since Equals is called on it. "prompt_generation"
            // reports use the prompt and prefix layout; any other style uses the text piece
            // layout.
            if (req.style.Equals("prompt_generation"))
            {
                res_str = ProcessReportRequest_PromptGen(req);
            }
            else
            {
                res_str = ProcessReportRequest_Std(req);
            }

            TaskResponse task_res = new TaskResponse();
            task_res.request = req;
            DateTime t2 = DateTime.Now;
            task_res.end2end_time_cost = (int)(t2.Subtract(t1).TotalMilliseconds);

            string log_line = "";

            // A builder returns null when its required request fields are missing, and "" when the
            // HTTP call threw; both are logged as an empty response.
            if (string.IsNullOrEmpty(res_str))
            {
                task_res.error_message = "Empty response.";
                log_line = string.Format("Fn: {0}, module: {1}, error message: {2}", req.fn, req.style, "Empty response");
                message_queue.Add(log_line);
                return;
            }

            // report API's return code is not important
            ElsaRioResponse response = null;
            // A log line is written only when the reply parses and has a header. A parse failure,
            // or a null header that throws into the catch, leaves only error_message set and logs
            // nothing.
            try
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<ElsaRioResponse>(res_str);
                task_res.response = response;
                task_res.time_cost = response.header.time_cost_ms;
                log_line = string.Format("Fn: {0}, module: {1}, ret_code: {2}, time cost: {3} ms, end2end: {4}", 
                                         req.fn, req.style, response.header.ret_code, task_res.time_cost, task_res.end2end_time_cost);
                message_queue.Add(log_line);
            }
            catch (Exception ex)
            {
                task_res.error_message = "Invalid response format for the report request";
            }
        }

        /// <summary>
        /// Performs one worker step for the main request types. It pops and debounces like
        /// ProcessTexSmartRequest, builds the request matching res_type, and on a parsed reply
        /// pushes a TaskResponse and logs timing. On failure only some types push a response, so
        /// consumers of the other types must handle missing replies.
        /// </summary>
        public void ProcessElsarioRequest(StdTaskTable task_table, ElsarioResponseType res_type, MessageQueue message_queue, bool is_gen = false)
        {
            StdTaskRequest req = task_table.PopLatestRequest();

            if (req == null)
            {
                Thread.Sleep(1);
                return;
            }

            while (req.delay > 0)
            {
                Thread.Sleep(req.delay);
                // update
                StdTaskRequest new_req = task_table.PopLatestRequest();

                if (new_req != null)
                {
                    req = new_req;
                }
                else
                {
                    break;
                }
            }

            DateTime t1 = DateTime.Now;

            string res_str = null;
            // Order matters: error detection, poetry and couplet read text_list whatever else is
            // set. Any other type with a non-null keyword_array takes the keyword builder before
            // the text-piece builder is tried.
            if (res_type == ElsarioResponseType.ErrorDetection)
            {
                res_str = ProcessErrorCorrectionRequest(req.text_list, req.target_lang);
            }
            else if (res_type == ElsarioResponseType.Poetry)
            {
                res_str = ProcessPoetryRequest(req.text_list, req.poetry_config);
            }
            else if (res_type == ElsarioResponseType.Couplet)
            {
                res_str = ProcessCoupletRequest(req.text_list, req.poetry_config);   
            }
            else if (req.keyword_array != null)
            {
                res_str = ProcessRequest(req.fn, req.keyword_array, 
                                         req.target_lang, req.domain, req.top_k, req.style, req.len);
            }
            else
            {
                // is_gen flows down to ProcessHttpRequest, which sends generation traffic through
                // web_client_gen_ so it does not queue behind web_client_'s lock.
                res_str = ProcessRequest(req.fn, req.text_piece, req.target_lang, req.domain, req.style, req.top_k, req.len, req.ime_session, null, is_gen);
            }

            TaskResponse task_res = new TaskResponse();
            task_res.request = req;
            DateTime t2 = DateTime.Now;
            task_res.end2end_time_cost = (int)(t2.Subtract(t1).TotalMilliseconds);

            // For an empty reply only ErrorDetection, Poetry and Couplet push a response carrying
            // the error message. Every other type pushes nothing and only logs.
            if (string.IsNullOrEmpty(res_str))
            {
                task_res.error_message = "Empty response.";
                string msg = string.Format("Fn: {0}, error message: {1}", req.fn, "Empty response");
                message_queue.Add(msg);
                //empty response
                if (res_type == ElsarioResponseType.ErrorDetection || res_type == ElsarioResponseType.Poetry ||
                    res_type == ElsarioResponseType.Couplet)
                {
                    task_table.PushResponse(task_res);
                }
                return;
            }

            // Cross-language IR replies have their own JSON shape, chosen below only for
            // TextCompletion; both flags must be set.
            bool is_cls_json_fmt = req.is_ir && req.is_cross_lang;

            ElsaRioResponse response = null;
            try
            {
                // Each response type maps to its own class. TextCompletion splits on the format
                // flag, and any type not listed here, TextNorm included, falls back to
                // StdResponse.
                if (res_type == ElsarioResponseType.TextCompletion)
                {
                    if (is_cls_json_fmt)
                    {
                        response = Newtonsoft.Json.JsonConvert.DeserializeObject<CrossLangIrResponse>(res_str);
                    }
                    else
                    {
                        response = Newtonsoft.Json.JsonConvert.DeserializeObject<TextCompletionResponse>(res_str);
                    }
                }
                else if (res_type == ElsarioResponseType.ErrorDetection)
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorCorrectionResponse>(res_str);
                }
                else if (res_type == ElsarioResponseType.Poetry)
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<PoetryResponse>(res_str);
                }
                else if (res_type == ElsarioResponseType.Couplet)
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<CoupletResponse>(res_str);
                }
                else if (res_type == ElsarioResponseType.TextGraph)
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<TextGraphResponse>(res_str);
                }
                else if (res_type == ElsarioResponseType.DocSearch)
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<DocSearchResponse>(res_str);
                }
                else
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<StdResponse>(res_str);
                }
               
                task_res.response = response;
                // A reply that parses to an object without a header throws here, before the push,
                // and ends in the catch like a malformed reply.
                task_res.time_cost = response.header.time_cost_ms;
                task_table.PushResponse(task_res);

                string msg = string.Format("Fn: {0}, time cost: {1} ms, end2end: {2}, req_delay: {3}", 
                                           req.fn, task_res.time_cost, task_res.end2end_time_cost, req.delay);
                message_queue.Add(msg);
            }
            catch (Exception ex)
            {
                // Poetry and couplet still get a response pushed on a parse failure, with its
                // error message already set.
                task_res.error_message = "Invalid response format.";
                if (res_type == ElsarioResponseType.Poetry || res_type == ElsarioResponseType.Couplet)
                {
                    task_table.PushResponse(task_res);
                }
            }
        }
        //general polish request

        public string ProcessPhrasePolishRequest(string fn, string text, int offset, int len, string prompt, string target_lang = "zh", PolishingTypeId type_id = PolishingTypeId.StdRewriting, bool is_rewriting_and_expansion_fn = false)
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = fn;
            req.header.uuid = pref_.uuid;

            // The checking code signs text and prompt joined with no separator, the same two
            // strings sent as segments.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append(text);
            if (!string.IsNullOrEmpty(prompt))
            {
                queryBuilder.Append(prompt);
            }
            string checkingCode = BuildCheckingCode(fn, queryBuilder.ToString(), pref_.uuid);
            req.header.code = checkingCode;

            Segment seg = new Segment();
            seg.str = text;
            seg.offset = offset;
            seg.len = len;
            req.segment_list.Add(seg);
            if (!string.IsNullOrEmpty(prompt))
            {
                seg = new Segment();
                seg.str = prompt;
                seg.status = "prompt";
                req.segment_list.Add(seg);
            }

            req.target_lang = target_lang;
            // Callers in rewriting-and-expansion mode ask for 10 candidates; all others ask for
            // 18.
            req.k = is_rewriting_and_expansion_fn ? 10 : 18;
            // Conversion to and from classical Chinese and summarization ignore the mode flag. The
            // rewriting, expansion and both types send their own style name only in
            // rewriting-and-expansion mode, otherwise "m2m". Example: Expansion with the flag
            // gives "expansion"; without it, "m2m". Unlisted types behave like StdRewriting.
            switch (type_id)
            {
                case PolishingTypeId.ToClassicalZh:
                    req.header.style = "m2a";
                    break;
                case PolishingTypeId.ToModernZh:
                    req.header.style = "a2m";
                    break;
                case PolishingTypeId.StdRewriting:
                    req.header.style = is_rewriting_and_expansion_fn ? "rewriting" : "m2m";
                    break;
                case PolishingTypeId.Expansion:
                    req.header.style = is_rewriting_and_expansion_fn ? "expansion" : "m2m";
                    break;
                case PolishingTypeId.Summarization:
                    req.header.style = "generation";
                    break;
                case PolishingTypeId.RewritingAndExpansion:
                    req.header.style = is_rewriting_and_expansion_fn ? "both" : "m2m"; 
                    break;
                default:
                    req.header.style = is_rewriting_and_expansion_fn ? "rewriting" : "m2m";
                    break;
            }

            string req_string = Newtonsoft.Json.JsonConvert.SerializeObject(req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Runs a polish request synchronously and wraps the reply. rtn.res stays null on every
        /// failure path, and error_message tells an empty reply apart from a malformed one.
        /// </summary>
        public TextPolishResponseEx ProcessPolishingRequest(TextPolishingArgs args)
        {
            Segment seg = args.seg;
            PolishingTypeId type_id = args.type_id;
            bool is_from_main_editor = args.is_from_main_editor;

            // Main-editor calls use "text_polish" and side-panel calls "rewriting_and_expansion";
            // Summarization overrides both with "summary".
            string fn = is_from_main_editor ? "text_polish" : "rewriting_and_expansion";
            if (type_id == PolishingTypeId.Summarization)
            {
                fn = "summary";
            }

            // The language comes from the segment's content, not from any setting, and decides
            // both target_lang and whether conversion is allowed.
            bool is_zh = StringUtil.IsChineseText(seg.str);
            string lang = is_zh ? "zh" : "en";

            var rtn = new TextPolishResponseEx();

            rtn.res = null;
            var is_zh_clas_convert = args.type_id == PolishingTypeId.ToClassicalZh || args.type_id == PolishingTypeId.ToModernZh;
            // Classical and modern Chinese conversion applies only to Chinese text. English input
            // returns at once with res null and no error message, so callers must treat that as
            // "not applicable".
            if (!is_zh && is_zh_clas_convert)
                return rtn;
            
            DateTime t1 = DateTime.Now;
            // Passing the negation of is_from_main_editor turns on rewriting-and-expansion mode
            // for side-panel calls, which picks their style names and k = 10.
            string response_str = ProcessPhrasePolishRequest(fn, seg.str, seg.offset, seg.len, args.prompt, lang, type_id, !(args.is_from_main_editor));
            double cur_time = DateTime.Now.Subtract(t1).TotalMilliseconds;

            if (string.IsNullOrEmpty(response_str))
            {
                rtn.error_message = "Empty response.";
                return rtn;
            }
            try
            {
                // A summary reply has a single summary string, so it is wrapped into a StdResponse
                // with one item. Callers then get the same TextPolishResponse shape for every
                // type.
                if (type_id == PolishingTypeId.Summarization)
                {
                    SummarizationResponse simple_res = Newtonsoft.Json.JsonConvert.DeserializeObject<SummarizationResponse>(response_str);
                    StdResponse std_res = new StdResponse();
                    std_res.header = simple_res.header;
                    StdResponseItem item = new StdResponseItem();
                    item.text = simple_res.summary;
                    std_res.item_list.Add(item);
                    rtn.res = new TextPolishResponse();
                    rtn.res.Set(std_res);
                }
                else if (is_from_main_editor)
                {
                    rtn.res = Newtonsoft.Json.JsonConvert.DeserializeObject<TextPolishResponse>(response_str);
                }
                else
                {
                    StdResponse std_res = Newtonsoft.Json.JsonConvert.DeserializeObject<StdResponse>(response_str);
                    rtn.res = new TextPolishResponse();
                    rtn.res.Set(std_res);
                }
            }
            catch (Exception ex)
            {
                rtn.error_message = "Invalid response format.";
                return rtn;
            }
            return rtn;
        }

        // generate article
        public bool GenerateArticle(ArticleResult result, string fn, string prompt, string prefix)
        {
            bool success = true;
            // Only "stream_rewriting" is kept; every other fn is sent as "prompt_generation".
            bool is_hybrid_task = (string.Compare(fn, "stream_rewriting") == 0);

            if (!is_hybrid_task) fn = "prompt_generation";

            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = fn;
            req.header.uuid = pref_.uuid;

            // The code signs prefix followed by prompt, whichever segment layout is used below.
            string checking_code = BuildCheckingCode(fn, prefix + prompt, pref_.uuid);
            req.header.code = checking_code;

            // Rewriting sends the prefix untagged and the prompt tagged "prompt". Generation tags
            // the prefix "editing" and leaves the prompt untagged.
            if (is_hybrid_task)
            {
                Segment seg = new Segment();
                seg.str = prefix;
                req.segment_list.Add(seg);

                seg = new Segment();
                seg.str = prompt;
                seg.status = "prompt";
                req.segment_list.Add(seg);
            }
            else
            {
                Segment seg = new Segment();
                seg.str = prefix;
                seg.status = "editing";
                req.segment_list.Add(seg);

                seg = new Segment();
                seg.str = prompt;
                req.segment_list.Add(seg);
            }

            string req_string = JsonConvert.SerializeObject(req);
            // This path uses HttpWebRequest on server_url_ instead of the shared WebClientEx, so
            // the body can be read incrementally while chunks arrive.
            Uri serverUri = new Uri(server_url_);

            try
            {
                System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)WebRequest.Create(serverUri);
                httpRequest.Method = "post";
                httpRequest.ContentType = "application/json; chatset=UTF-8";

                byte[] buf = System.Text.Encoding.UTF8.GetBytes(req_string);
                Stream stream = httpRequest.GetRequestStream();
                stream.Write(buf, 0, buf.Length);
                stream.Close();

                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse();
                if (httpResponse != null)
                {
                    try
                    {
                        // Exceptions while reading or parsing chunks count as Other. Anything
                        // thrown outside this inner try, from connecting to receiving headers,
                        // counts as Connection.
                        success = ExtractArticleResult(result, httpResponse);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        result.SetErrorType(ArticleResult.ErrorType.Other);
                    }
                }

                httpResponse.Close();
                httpRequest.Abort();
            }
            catch (Exception ex)
            {
                success = false;
                result.SetErrorType(ArticleResult.ErrorType.Connection);
            }

            return success;
        }

        /// <summary>
        /// Reads the response body in reads of up to 4096 bytes into bin_stream, where offset marks
        /// the first byte not yet parsed. After each read every complete chunk found by ChunkEndPos
        /// is parsed and added to result. At end of stream any remaining bytes are parsed as the
        /// last chunk and the result is marked complete.
        /// </summary>
        protected bool ExtractArticleResult(ArticleResult result, System.Net.HttpWebResponse response)
        {
            bool success = true;

            Stream stream = response.GetResponseStream();

            int offset = 0;
            byte[] buf = new byte[4096];
            MemoryStream bin_stream = new MemoryStream();

            // Nothing in the loop clears success. The loop exits only through the end-of-stream
            // break, or through an exception that GenerateArticle catches.
            while (success == true)
            {
                int len = stream.Read(buf, 0, 4096);

                if (len == 0)
                {
                    // Leftover bytes at the end have no delimiter after them, so they are parsed
                    // as one last chunk. That chunk's ret_code sets the final error type.
                    if (offset < bin_stream.Length)
                    {
                        int chunk_len = (int)bin_stream.Length - offset;
                        bin_stream.Position = offset;
                        bin_stream.Read(buf, 0, chunk_len);
                        string chunk_str = System.Text.Encoding.UTF8.GetString(buf, 0, chunk_len);
                        ArticleResultChunk chunk = Newtonsoft.Json.JsonConvert.DeserializeObject<ArticleResultChunk>(chunk_str);
                        result.AddChunk(chunk);
                        ArticleResult.ErrorType error_type =
                            string.Equals(chunk.header.ret_code, "succ", StringComparison.OrdinalIgnoreCase) ?
                            ArticleResult.ErrorType.Succ : ArticleResult.ErrorType.Other;
                        result.SetErrorType(error_type);
                    }
                    result.SetHasAllChunks(true);
                    break;
                }

                // Position is moved back to the end because the parsing reads below leave it
                // inside the stream.
                bin_stream.Position = bin_stream.Length;
                bin_stream.Write(buf, 0, len);
                // buf grows to hold every byte not yet parsed, so a chunk of 4096 bytes or more,
                // or the tail at end of stream, fits in it
                if (bin_stream.Length - offset > buf.Length)
                {
                    buf = new byte[bin_stream.Length - offset];
                }

                //Chunk end pos
                int chunk_endpos = ChunkEndPos(bin_stream, offset);

                while (chunk_endpos > offset)
                {
                    int chunk_len = chunk_endpos - offset;

                    bin_stream.Position = offset;
                    bin_stream.Read(buf, 0, chunk_len);
                    string chunk_str = System.Text.Encoding.UTF8.GetString(buf, 0, chunk_len);
                    ArticleResultChunk chunk = Newtonsoft.Json.JsonConvert.DeserializeObject<ArticleResultChunk>(chunk_str);

                    result.AddChunk(chunk);
                    // Advancing offset before the next search keeps each chunk from being parsed
                    // twice.
                    offset = chunk_endpos;

                    // ret_code is compared case-insensitively with "succ". Each chunk overwrites
                    // the error type, so the last chunk seen decides it.
                    if (string.Equals(chunk.header.ret_code, "succ", StringComparison.OrdinalIgnoreCase))
                    {
                        result.SetErrorType(ArticleResult.ErrorType.Succ);
                    }
                    else
                    {
                        // offset was just advanced past the chunk, so it equals the chunk's length
                        // only when the chunk is the first one.
                        ArticleResult.ErrorType error_type = offset == chunk_len ? ArticleResult.ErrorType.OnlyChunk :
                            ArticleResult.ErrorType.Other;
                        // Example: a first chunk of 120 bytes that fails gives offset 120 ==
                        // chunk_len, so OnlyChunk. A failing second chunk of 80 bytes gives offset
                        // 200 != 80, so Other.
                        result.SetErrorType(error_type);
                    }

                    chunk_endpos = ChunkEndPos(bin_stream, offset);
                }
            }

            stream.Close();
            return success;
        }

        /// <summary>
        /// Finds where the chunk starting at start_offset ends. Chunks are separated by the byte
        /// pair "}{" followed by a line feed or tab; the returned index is that '{', so the chunk
        /// ends with '}' and the next one begins at '{'. Example: '}' at 99, '{' at 100 and a line
        /// feed at 101 return 100. With no separator found it returns start_offset. It moves the
        /// stream position, so callers set Position before reading.
        /// </summary>
        protected int ChunkEndPos(MemoryStream ms, int start_offset)
        {
            int end_offset = start_offset;
            byte pre_ch = 0;
            byte pre_ch2 = 0;
            ms.Seek(start_offset, SeekOrigin.Begin);

            for (int n = start_offset; n < ms.Length; n++)
            {
                byte ch = (byte)ms.ReadByte();
                if (ch == 0x0A || ch == 0x09)
                {
                    if (pre_ch == '{' && pre_ch2 == '}')
                    {
                        end_offset = n - 1;
                        return end_offset;
                    }
                }
                pre_ch2 = pre_ch;
                pre_ch = ch;
            }

            return end_offset;
        }

        /// <summary>
        /// Builds a poetry request with one segment per keyword, each tagged with config.hit_type;
        /// config must be non-null. A null keyword list sends zero segments. No checking code is
        /// set, and HTTP failures return "".
        /// </summary>
        public string ProcessPoetryRequest(List<string> keyword_list, PoetryConfiguration config)
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = "poetry";
            req.header.uuid = pref_.uuid;

            req.len = config.len;

            int keyword_count = keyword_list == null ? 0 : keyword_list.Count;
            for (int i = 0;i < keyword_count;i++)
            {
                Segment seg = new Segment();
                seg.str = keyword_list[i];
                seg.type = config.hit_type;
                req.segment_list.Add(seg);
            }

            string req_string = JsonConvert.SerializeObject(req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Same as the poetry builder, except each keyword is cut to its first two characters.
        /// Example: "ABCD" is sent as "AB", while null or empty keywords go through unchanged.
        /// </summary>
        public string ProcessCoupletRequest(List<string> keyword_list, PoetryConfiguration config)
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = "couplet";
            req.header.uuid = pref_.uuid;

            req.len = config.len;

            int keyword_count = keyword_list == null ? 0 : keyword_list.Count;
            for (int i = 0; i < keyword_count; i++)
            {
                string keyword = keyword_list[i];
                int sz = string.IsNullOrEmpty(keyword) ? 0 : keyword.Length;
                Segment seg = new Segment();
                seg.str = sz > 2 ? keyword.Substring(0, 2) : keyword;
                seg.type = config.hit_type;
                req.segment_list.Add(seg);
            }

            string req_string = JsonConvert.SerializeObject(req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }
        /// <summary>
        /// Splits text_piece around its selection into ordered segments, with the selected or
        /// preceding text tagged "editing", and returns the raw reply, or "" on HTTP failure.
        /// text_piece must be non-null.
        /// </summary>
        public string ProcessRequest(string fn, TextPiece text_piece, string target_lang = "zh",
            string domain = "generic", string style = "", int top_k = 10, int len = 30,
            ImeSession ime_session = null, MessageQueue message_queue = null, bool is_gen = false)
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = fn;
            req.header.domain = domain;
            req.header.style = style;
            req.header.uuid = pref_.uuid;
            req.target_lang = target_lang;
            req.k = top_k;
            req.len = len;

            if (ime_session != null)
            {
                req.session = ime_session;
            }

            // With a selection, any text before it goes first untagged, then the selection tagged
            // "editing". This branch sets no checking code.
            if (text_piece.Selection.Length > 0)
            {
                Segment seg = null;
                if (text_piece.Selection.Start > 0)
                {
                    seg = new Segment();
                    seg.str = text_piece.Str.Substring(0, text_piece.Selection.Start);
                    req.segment_list.Add(seg);
                }
                seg = new Segment();
                seg.str = text_piece.Str.Substring(text_piece.Selection.Start, text_piece.Selection.Length);
                seg.status = "editing";
                req.segment_list.Add(seg);
            }
            else
            {
                // With an empty selection the caret is at Selection.Start: all text before it
                // becomes a single "editing" segment and is signed. Example: "abcdef" with the
                // caret at 3 sends "abc" as editing and then "def" below.
                string piece_str = text_piece.Str.Substring(0, text_piece.Selection.Start);
                Segment seg = new Segment();
                seg.str = piece_str;
                seg.status = "editing";
                req.segment_list.Add(seg);

                string new_checking_code = BuildCheckingCode(fn, piece_str, pref_.uuid);
                req.header.code = new_checking_code;
            }
            // In both branches any text from Selection.End onward is sent last as a plain segment.
            // Example: selecting "bc" in "abcdef" sends "a", "bc" (editing) and "def".
            if (text_piece.Str.Length > text_piece.Selection.End)
            {
                Segment seg = new Segment();
                seg.str = text_piece.Str.Substring(text_piece.Selection.End);
                req.segment_list.Add(seg);
            }

            string req_string = JsonConvert.SerializeObject(req);
            // When a queue is given, the raw request JSON is logged before sending.
            if (message_queue != null)
            {
                message_queue.Add(req_string);
            }

            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string, null, is_gen);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }
        //Simple version
        public string ProcessRequest(string fn, string prefix_str, string target_lang = "zh", string domain = "generic")
        {
            Segment seg = new Segment();
            seg.str = prefix_str;
            seg.status = "editing";

            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = fn;
            req.header.domain = domain;
            req.header.uuid = pref_.uuid;
            string new_checking_code = BuildCheckingCode(fn, prefix_str, pref_.uuid);
            req.header.code = new_checking_code;
            req.segment_list.Add(seg);
            req.target_lang = target_lang;

            string req_string = JsonConvert.SerializeObject(req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Sends each non-empty keyword as a plain segment and skips null or empty entries;
        /// keyword_array itself must be non-null. No checking code is set.
        /// </summary>
        public string ProcessRequest(string fn, string[] keyword_array, string target_lang = "zh", string domain = "general", int k = 10,
            string style = null, int len = 60)
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = fn;
            req.header.domain = domain;
            req.header.style = style;
            req.header.uuid = pref_.uuid;
            req.len = len;

            foreach (string keyword in keyword_array)
            {
                if (string.IsNullOrEmpty(keyword))
                {
                    continue;
                }

                Segment seg = new Segment();
                seg.str = keyword;
                req.segment_list.Add(seg);
            }
            
            req.target_lang = target_lang;
            req.k = k;

            string req_string = JsonConvert.SerializeObject(req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Sends one segment per line; line_list must be non-null. The dedicated
        /// error_detection_client_ keeps these calls from waiting on the general client's lock.
        /// </summary>
        public string ProcessErrorCorrectionRequest(List<string> line_list, string target_lang = "zh")
        {
            ElsaRioRequest req = new ElsaRioRequest();
            req.header.fn = "error_correction";
            req.header.uuid = pref_.uuid;
            req.target_lang = target_lang;

            foreach (string line in line_list)
            {
                Segment seg = new Segment();
                seg.str = line;
                req.segment_list.Add(seg);
            }
            string req_string = JsonConvert.SerializeObject(req);

            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string, error_detection_client_);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Sends text to texsmart_server_url_ and returns only norm_str. Any failure in sending or
        /// parsing gives null.
        /// </summary>
        public string ProcessRestoreCaseRequest(string input_text)
        {
            TexSmartRequest req = new TexSmartRequest();
            req.header.uuid = pref_.uuid;
            req.str = input_text;
            string req_string = JsonConvert.SerializeObject(req);

            string response_str = null;
            try
            {
                response_str = ProcessTexSmartRequest(req_string, texsmart_client_);
                var tex_smart_response = Newtonsoft.Json.JsonConvert.DeserializeObject<TexSmartResponse>(response_str);
                return tex_smart_response.norm_str;
            }
            catch (Exception ex)
            {
                response_str = null;
            }

            return response_str;
        }

        /// <summary>
        /// Returns the parsed reply, or null when the call or the parse throws. With is_norm_only
        /// false, the request also turns on segmentation, tagging and NER.
        /// </summary>
        public TexSmartResponse ProcessNluRequest(string input_text, bool is_norm_only)
        {
            TexSmartRequest req = new TexSmartRequest();

            req.header.uuid = pref_.uuid;
            req.str = input_text;
            if (!is_norm_only)
            {
                req.options.word_seg.enable = true;
                req.options.pos_tagging.enable = true;
                req.options.ner.enable = true;
            }

            string req_string = JsonConvert.SerializeObject(req);

            TexSmartResponse response = null;
            try
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<TexSmartResponse>(
                    ProcessTexSmartRequest(req_string, texsmart_client_));
            }
            catch (Exception ex)
            {

            }
            return response;
        }

        /// <summary>
        /// Requests a block translation and returns the parsed reply with source_text set to the
        /// input, or null on failure. It goes through error_detection_client_, so it shares that
        /// client's lock with error correction.
        /// </summary>
        public AutoTranslationResponse AutoTranslation(string input_text, string source_lang, string target_lang)
        {
            AutoTranslationRequest req = new AutoTranslationRequest();

            req.header.fn = "auto_translation_block";
            req.header.uuid = pref_.uuid;
            req.text_domain = "general";
            req.text_style = "sentence";
            req.source.text_block = input_text;
            req.source.lang = source_lang;
            req.target.lang = target_lang;

            string req_string = JsonConvert.SerializeObject(req);

            AutoTranslationResponse response = null;
            try
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<AutoTranslationResponse>(
                    ProcessTranSmartRequest(req_string, error_detection_client_));
                response.source_text = input_text;
                return response;
            }
            catch (Exception ex)
            {

            }
            return response;
        }

        /// <summary>
        /// Posts JSON to server_url_ and returns the reply body. Exceptions propagate, and every
        /// caller here turns them into "". An explicit client wins; otherwise is_gen chooses
        /// between the generation and general clients.
        /// </summary>
        public string ProcessHttpRequest(string request_str, WebClientEx web_client = null, bool is_gen = false)
        {
            var req_content = new StringContent(request_str, Encoding.UTF8, "application/json");
            string url = server_url_;

            if (web_client == null)
            {
                web_client = is_gen ? web_client_gen_ :  web_client_;
            }

            string rep_str = null;
            // WebClient does not allow overlapping requests on one instance, so each client
            // doubles as its own lock. The headers and encoding are set again under the lock
            // before every upload.
            lock (web_client)
            {
                web_client.Headers["Content-type"] = "application/json";
                web_client.Encoding = Encoding.UTF8;
                rep_str = web_client.UploadString(url, request_str);
            }

            return rep_str;
        }

        /// <summary>
        /// Same as ProcessHttpRequest but posts to texsmart_server_url_, with texsmart_client_ as
        /// the default client.
        /// </summary>
        private string ProcessTexSmartRequest(string request_str, WebClientEx web_client = null)
        {
            var req_content = new StringContent(request_str, Encoding.UTF8, "application/json");
            string url = texsmart_server_url_;

            if (web_client == null)
            {
                web_client = texsmart_client_;
            }

            string rep_str = null;
            lock (web_client)
            {
                web_client.Headers["Content-type"] = "application/json";
                web_client.Encoding = Encoding.UTF8;
                rep_str = web_client.UploadString(url, request_str);
            }

            return rep_str;
        }

        /// <summary>
        /// Builds a report on a prompt-generation result and returns the raw reply: null when
        /// text_list is missing, "" on HTTP failure. The prompt, text_list[0] as prefix and
        /// text_list[1] as response are each added only when present, each followed by "\n" in the
        /// signed string, which ends with the score.
        /// </summary>
        private string ProcessReportRequest_PromptGen(StdTaskRequest req)
        {
            if (req.text_list == null)
            {
                return null;
            }
            ElsaRioReportRequest_PromptGen report_req = new ElsaRioReportRequest_PromptGen();
            report_req.header.fn = req.fn;
            report_req.header.uuid = pref_.uuid;
            report_req.module_name = req.style;
            StringBuilder queryBuilder = new StringBuilder();

            report_req.request = new ElsaRioInput_PromptGen();

            report_req.request.query = req.prompt;
            if (!string.IsNullOrEmpty(report_req.request.query))
            {
                queryBuilder.Append(report_req.request.query);
                queryBuilder.Append("\n");
            }

            if (req.text_list.Count > 0)
            {
                report_req.request.prefix = req.text_list[0];
                queryBuilder.Append(report_req.request.prefix);
                queryBuilder.Append("\n");
            }

            if (req.text_list.Count > 1)
            {
                report_req.response = req.text_list[1];
                queryBuilder.Append(report_req.response);
                queryBuilder.Append("\n");
            }
            // score
            int score_val = 2 * (req.len + 1);
            // Example: req.len 0 gives score "2" and req.len 2 gives "6"; that string is both sent
            // and signed.
            report_req.score = score_val.ToString();
            queryBuilder.Append(report_req.score);

            // Reports are signed with module_name, which is req.style, not with fn.
            string checkingCode = BuildCheckingCode(report_req.module_name, queryBuilder.ToString(), pref_.uuid);
            report_req.header.code = checkingCode;

            string req_string = JsonConvert.SerializeObject(report_req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Builds a report on a standard result: the text piece's string is the request and
        /// text_list[0] the response. It returns null unless both text_piece and text_list are set,
        /// and "" on HTTP failure. Signing follows the same newline-joined layout and 2 * (len + 1)
        /// score as the prompt-generation report.
        /// </summary>
        private string ProcessReportRequest_Std(StdTaskRequest req)
        {
            if (req.text_piece == null || req.text_list == null)
            {
                return null;
            }
            ElsaRioReportRequest_Std report_req = new ElsaRioReportRequest_Std();
            report_req.header.fn = req.fn;
            report_req.header.uuid = pref_.uuid;
            report_req.module_name = req.style;
            StringBuilder queryBuilder = new StringBuilder();

            report_req.request = req.text_piece.Str;

            if (!string.IsNullOrEmpty(report_req.request))
            {
                queryBuilder.Append(report_req.request);
                queryBuilder.Append("\n");
            }

            if (req.text_list.Count > 0)
            {
                report_req.response = req.text_list[0];
                queryBuilder.Append(report_req.response);
                queryBuilder.Append("\n");
            }
            
            // score
            int score_val = 2 * (req.len + 1);
            report_req.score = score_val.ToString();
            queryBuilder.Append(report_req.score);

            string checkingCode = BuildCheckingCode(report_req.module_name, queryBuilder.ToString(), pref_.uuid);
            report_req.header.code = checkingCode;

            string req_string = JsonConvert.SerializeObject(report_req);
            string response_str = "";
            try
            {
                response_str = ProcessHttpRequest(req_string);
            }
            catch (Exception ex)
            {
                response_str = "";
            }
            return response_str;
        }

        /// <summary>
        /// Same as ProcessHttpRequest but posts to transmart_service_url_.
        /// </summary>
        private string ProcessTranSmartRequest(string request_str, WebClientEx web_client = null, bool is_gen = false)
        {
            var req_content = new StringContent(request_str, Encoding.UTF8, "application/json");
            string url = transmart_service_url_;

            if (web_client == null)
            {
                web_client = is_gen ? web_client_gen_ : web_client_;
            }

            string rep_str = null;
            lock (web_client)
            {
                web_client.Headers["Content-type"] = "application/json";
                web_client.Encoding = Encoding.UTF8;
                rep_str = web_client.UploadString(url, request_str);
            }

            return rep_str;
        }

        /// <summary>
        /// Picks a random entry from the language's prompt table. Entries hold up to three
        /// tab-separated fields: prompt, keywords and prefix. Missing fields become "". Example:
        /// "p\tk" yields prompt "p", keywords "k" and an empty prefix.
        /// </summary>
        public TextGenExample GetRandomExample_TextGen(LanguageId lang, Random rng)
        {
            TextGenExample example = new TextGenExample();
            string[] arr = lang == LanguageId.ZhCN ? StringTable.ChsPromptArray : StringTable.EnPromptArray;
            int cnt = arr.Length;
            int idx = Math.Max(0, Math.Min(rng.Next(0, cnt), cnt - 1));
            string gen_ex = arr[idx];
            int pos1 = gen_ex.IndexOf('\t');
            int pos2 = pos1 >= 0 ? gen_ex.IndexOf('\t', pos1 + 1) : -1;
            example.prompt = pos1 >= 0 ? gen_ex.Substring(0, pos1) : gen_ex;
            example.keywords = "";
            example.prefix = "";
            if (pos1 >= 0)
            {
                example.keywords = pos2 >= 0 ? gen_ex.Substring(pos1 + 1, pos2 - pos1 - 1) : gen_ex.Substring(pos1 + 1);
                example.prefix = pos2 >= 0 ? gen_ex.Substring(pos2 + 1) : "";
            }
            return example;
        }

        /// <summary>
        /// StdRewriting gets a rewriting instruction and every other type a summary instruction, in
        /// Chinese or English by is_zh, with the input text appended after a newline.
        /// </summary>
        public static string BuildPolishingPrompt(string input_text, PolishingTypeId type_id, bool is_zh)
        {
            string prompt = null;
            if (type_id == PolishingTypeId.StdRewriting)
            {
                if (is_zh)
                    prompt = string.Format("逐句改写下面的文本，表达方式尽可能与原文不同，但保持语义不变：\n{0}", input_text);
                else
                    prompt = string.Format("{1}, {2}, {3}: \n{0}",
                                           input_text, "Please rewrite the following text",
                                           "in a way that is as different as possible from the original",
                                           "but with the same meaning");
            }
            else
            {
                if (is_zh)
                    prompt = string.Format("给出下面文本的简短摘要：\n{0}", input_text);
                else
                    prompt = string.Format("Please give a brief summary of the following text: \n{0}", input_text);
            }
            return prompt;
        }

        /// <summary>
        /// Builds a generation request with no text piece and zero delay, so a worker sends it
        /// without debouncing and GenerateArticle uses an empty prefix.
        /// </summary>
        public static StdTaskRequest BuildArticleGenerationRequest(string prompt, bool is_zh, string domain)
        {
            var req = new StdTaskRequest
            {
                fn = "prompt_generation",
                domain = domain,
                text_piece = null,
                prompt = prompt,
                target_lang = is_zh ? "zh" : "en",
                delay = 0
            };
            return req;
        }

        /// <summary>
        /// Builds a request whose fn "stream_rewriting" is the one value GenerateArticle keeps. The
        /// input text, carried in the text piece, becomes the prefix segment.
        /// </summary>
        public static StdTaskRequest BuildStreamRewritingRequest(string input_text, string prompt, bool is_zh, string domain)
        {
            StdTaskRequest req = new StdTaskRequest();

            req.fn = "stream_rewriting";
            req.domain = domain;
            req.text_piece = new TextPiece();
            req.text_piece.Str = input_text;
            req.prompt = prompt;
            req.target_lang = is_zh ? "zh" : "en";
            req.delay = 0;

            return req;
        }


        // private member
        // endpoint
        private string server_url_ = "https://writing-service.example/api/";

        /// <summary>
        /// Endpoint for normalization and NLU calls; Init rebuilds it from services_url.
        /// </summary>
        private string texsmart_server_url_ = "https://nlu-service.example/api/";

        private string transmart_service_url_ = "https://translation-service.example/api/imt";

        // Hash seeds shared with the server; replace with the deployment's values.
        private int[] prime_array = new int[] { 2, 3, 5, 7, 11, 13, 17, 19 };

        /// <summary>
        /// Default client for general calls and the lock guarding them.
        /// </summary>
        private WebClientEx web_client_ = new WebClientEx(5000);

        /// <summary>
        /// Client for generation calls, chosen when is_gen is set, so long generation does not
        /// block other requests.
        /// </summary>
        private WebClientEx web_client_gen_ = new WebClientEx(5000);

        /// <summary>
        /// Shared by error correction and AutoTranslation, which therefore serialize against each
        /// other.
        /// </summary>
        private WebClientEx error_detection_client_ = new WebClientEx(5000);

        /// <summary>
        /// Client used for normalization and NLU calls.
        /// </summary>
        private WebClientEx texsmart_client_ = new WebClientEx(2000);

        /// <summary>
        /// Set by Init; its uuid is read by almost every request builder, so it must be non-null
        /// before they run.
        /// </summary>
        private Preferences pref_;
    };
}
