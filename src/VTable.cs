/*
 * Passes work between threads through small slots guarded by locks. StdTaskTable keeps a single
 * pending request, so each push replaces the one before it, and a FIFO queue of responses; each
 * has its own lock and the two are never held at the same time. FileLoadingTaskHandler keeps one
 * new-task slot and one done-task slot. Run takes the new task, builds its pages outside the lock,
 * and publishes the result only if no newer task arrived in the meantime. A task that is not yet
 * finished goes back into the new-task slot as a clone, so repeated Run calls carry on with it.
 */
using System;
using System.Collections.Generic;

namespace Effidit
{
    /// <summary>
    /// Mutable bundle of inputs for one task; the defaults are target_lang "zh", top_k 10, len 30
    /// and is_ascii_letter true.
    /// </summary>
    public class StdTaskRequest
    {
        public int id;
        public string fn;
        public string target_lang = "zh";
        public int top_k = 10;
        public int len = 30;
        public string domain;
        public string style;
        public string tab_sid;
        public bool is_ir;
        public bool is_prefix;
        public bool is_cross_lang;
        public bool is_ascii_letter = true;
        public TextPiece text_piece;
        public string prompt;
        public string[] keyword_array;
        public List<string> text_list;
        public List<ulong> key_list;
        public ImeSession ime_session;
        public bool is_symbol;
        public bool is_for_background;
        public int delay;
        public PoetryConfiguration poetry_config;
        /// <summary>
        /// Copies the listed fields one by one. Reference fields (text_piece, text_list, key_list,
        /// keyword_array, ime_session, poetry_config) are shared with the source, not duplicated. A field added
        /// to the class is not copied until it is added here too.
        /// </summary>
        public void Set(StdTaskRequest source)
        {
            id = source.id;
            fn = source.fn;
            domain = source.domain;
            style = source.style;
            tab_sid = source.tab_sid;
            is_ir = source.is_ir;
            is_prefix = source.is_prefix;
            is_cross_lang = source.is_cross_lang;
            text_piece = source.text_piece;
            prompt = source.prompt;
            keyword_array = source.keyword_array;
            text_list = source.text_list;
            key_list = source.key_list;
            target_lang = source.target_lang;
            top_k = source.top_k;
            len = source.len;
            is_ascii_letter = source.is_ascii_letter;
            is_symbol = source.is_symbol;
            is_for_background = source.is_for_background;
            delay = source.delay;
            ime_session = source.ime_session;
            poetry_config = source.poetry_config;
        }
        /// <summary>
        /// True only when all four inputs are absent; for example, a null text_piece, an empty
        /// text_list, a null keyword_array and a prompt of "" give true. key_list is not checked,
        /// so a request that carries only a key_list counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return IsEmptyTextPiece()
                && (text_list == null || text_list.Count <= 0)
                && (keyword_array == null || keyword_array.Length == 0)
                && string.IsNullOrEmpty(prompt);
        }
        public bool IsEmptyTextPiece()
        {
            return (text_piece == null || string.IsNullOrEmpty(text_piece.Str));
        }
        public bool HasKeyList()
        {
            return key_list != null && key_list.Count > 0;
        }
        /// <summary>
        /// Nulls only the payload fields; id, fn, the flags and the other settings keep their
        /// values.
        /// </summary>
        public void Clear()
        {
            text_piece = null;
            text_list = null;
            keyword_array = null;
            key_list = null;
            prompt = null;
        }
    }
    /// <summary>
    /// Pairs the request that produced a result with the service response or an error_message,
    /// along with its timings.
    /// </summary>
    public class TaskResponse
    {
        private TaskId id;
        public StdTaskRequest request;
        public ElsaRioResponse response;
        public string error_message;
        public float time_cost;
        public float end2end_time_cost;
    }
    public class StdTaskTable
    {
        /// <summary>
        /// Also serves as the lock object for the pending request, so the field is never
        /// reassigned; PushRequest copies into it rather than replacing it.
        /// </summary>
        private StdTaskRequest request_ = new StdTaskRequest();
        private Queue<TaskResponse> response_queue_ = new Queue<TaskResponse>(); 
        /// <summary>
        /// Takes the request lock and then the queue lock one after the other, never both at once.
        /// </summary>
        public void Clear()
        {
            lock(request_)
            {
                request_.text_piece = null;
                request_.text_list = null;
                request_.keyword_array = null;
                request_.prompt = null;
            }
            lock (response_queue_)
            {
                response_queue_.Clear();
            }
        }
        /// <summary>
        /// Overwrites any request not yet popped; the reference fields of req become shared with
        /// the slot.
        /// </summary>
        public void PushRequest(StdTaskRequest req)
        {
            lock (request_)
            {
                request_.Set(req);
            }
        }
        public bool HasRequest()
        {
            bool has_req = false;
            lock (request_)
            {
                has_req = !request_.IsEmpty();
            }
            return has_req;
        }
        /// <summary>
        /// Copies the slot into a new object before clearing it, so the caller keeps the payload
        /// while HasRequest reports false until the next push. Returns null when the slot is empty.
        /// </summary>
        public StdTaskRequest PopLatestRequest()
        {
            StdTaskRequest req = null;
            lock (request_)
            {
                if (!request_.IsEmpty())
                {
                    req = new StdTaskRequest();
                    req.Set(request_);
                    request_.Clear();
                }
            }
            return req;
        }
        public void PushResponse(TaskResponse res)
        {
            lock (response_queue_)
            {
                response_queue_.Enqueue(res);
            }
        }
        /// <summary>
        /// Dequeues in arrival order and returns null when the queue is empty.
        /// </summary>
        public TaskResponse PopResponse()
        {
            TaskResponse res = null;
            lock (response_queue_)
            {
                if (response_queue_.Count > 0)
                {
                    res = response_queue_.Dequeue();
                }
            }
            return res;
        }
        /// <summary>
        /// Drains the whole queue and keeps only the last entry; with r1, r2 and r3 queued it
        /// returns r3 and drops r1 and r2, while an empty queue gives null.
        /// </summary>
        public TaskResponse PopLatestResponse()
        {
            TaskResponse res = null;
            lock (response_queue_)
            {
                while (response_queue_.Count > 0)
                {
                    res = response_queue_.Dequeue();
                }
            }
            return res;
        }
    }
    /// <summary>
    /// Holds at most one pending and one finished task; the handler also locks on the table
    /// instance itself.
    /// </summary>
    class FileLoadingTaskTable
    {
        public FileLoadingTask NewTask;
        public FileLoadingTask DoneTask;
    }
    public class FileLoadingTaskHandler
    {
        private FileLoadingTaskTable task_table_ = new FileLoadingTaskTable();
        /// <summary>
        /// Replaces any pending task that Run has not yet taken.
        /// </summary>
        public void AddTask(FileLoadingTask task)
        {
            lock(task_table_)
            {
                task_table_.NewTask = task;
            }
        }
        /// <summary>
        /// Hands over the finished task once; a second call returns null until Run publishes
        /// another.
        /// </summary>
        public FileLoadingTask RetrieveDoneTask()
        {
            FileLoadingTask task = null;
            lock (task_table_)
            {
                task = task_table_.DoneTask;
                task_table_.DoneTask = null;
            }
            return task;
        }
        /// <summary>
        /// The work happens outside the lock, so AddTask is not blocked while pages are built.
        /// </summary>
        public void Run()
        {
            FileLoadingTask task = null;
            lock (task_table_)
            {
                if (task_table_.NewTask != null)
                {
                    task = task_table_.NewTask;
                    task_table_.NewTask = null;
                }
            }
            if (task != null)
            {
                CollectFilePages(task);

                lock (task_table_)
                {
                    // If AddTask stored a newer task during CollectFilePages, this result is
                    // dropped and the newer task stays queued.
                    if (task_table_.NewTask == null)
                    {
                        task_table_.DoneTask = task;
                        // An unfinished task that has not failed is requeued as a clone, so the next
                        // Run continues it while the published DoneTask object stays unchanged.
                        task_table_.NewTask = (task.IsDone || task.HasError) ? null : task.Clone();
                    }
                }
            }
        }
        /// <summary>
        /// Run ignores the return value and reads progress from the task's IsDone and HasError
        /// instead.
        /// </summary>
        private bool CollectFilePages(FileLoadingTask task)
        {
            return FileLoading.BuildSpecOfPages(task);
        }
    }
}
