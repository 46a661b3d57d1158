/*
 * Keeps one UTF-8 text file in a directory and replaces it using two side files. A save writes the
 * new content to name.alt, renames the current file to name.del, and then renames .alt to the real
 * name. A load promotes a leftover .alt when the main file is missing. Init must run first, since
 * every other method builds paths from the directory and name it stores. Loads return null on
 * failure and an empty result when there is no data.
 */
using System;
using System.IO;
using System.Text;

namespace Effidit
{
    public class TransactionDataBlock
    {
        // 初始化存储块
        public Boolean Init(string dir, string file_name)
        {
            dir_ = new DirectoryInfo(dir);
            file_name_ = file_name;

            return Directory.Exists(dir) && !string.IsNullOrEmpty(file_name);
        }

        // 返回全部文本 null:失败 "":无数据
        public string LoadText()
        {
            string file_path = GetFilePathForLoading();

            if (string.IsNullOrEmpty(file_path))
            {
                // Tells "no file" ("") apart from a failed restore of the .alt file (null).
                return file_path != null ? "" : null;
            }

            string s = null;
            try {
                s = System.IO.File.ReadAllText(file_path, Encoding.UTF8);
            } catch (Exception) {
                s = null;
            }
            return s;
        }

        // 返回多行文本 null: 失败 []: 无数据
        public string[] LoadAllLines()
        {
            string file_path = GetFilePathForLoading();

            if (string.IsNullOrEmpty(file_path))
            {
                return file_path != null ? new string[0] : null;
            }

            string[] s = null;
            try {
				s = System.IO.File.ReadAllLines(file_path, Encoding.UTF8);
            } catch (Exception) {
                s = null;
            }
            return s;
        }

        // 获取用于加载的文件路径
        public string GetFilePathForLoading()
        {
            // Returns "" if neither the file nor its .alt exists, and null if renaming .alt into
            // place fails. Otherwise it returns the main path.
            string file_path = Path.Combine(dir_.FullName, file_name_);
            string file_path_alt = file_path + ".alt";

            // 处理备份文件
            if (!File.Exists(file_path)) {
                if (File.Exists(file_path_alt)) {
                    try {
                        // Promotes the .alt copy from an interrupted save, so the main file exists
                        // for this and later loads.
                        File.Move(file_path_alt, file_path);
                    } catch (Exception) {
                        // 出现IO错误
                        return null;
                    }
                } else {
                    return "";
                }
            }

            return file_path;
        }

        // 保存多行文本 成功:true 失败:false
        public Boolean SaveText(string[] lines)
        {
            Boolean result = true;
            string file_path = Path.Combine(dir_.FullName, file_name_);
            // 'file_path' + ".alt" 有效期间:正在写入/写入完成后替换原有文件之前
            string file_path_alt = file_path + ".alt";
            // 'file_path' + ".del" 有效期间:替换原有文件到删除原有文件之前
            string file_path_del = file_path + ".del";

            // 写入文件
            try {
                // File.Move throws if the target exists. Clearing a leftover .del here lets the
                // later rename of the main file to .del succeed, and its content at .alt is then
                // overwritten.
                if (File.Exists(file_path_del)) {
                    File.Move(file_path_del, file_path_alt);
                }
                File.WriteAllLines(file_path_alt, lines, Encoding.UTF8);
            } catch (Exception) {
                // IO错误，只有备份文件(如果存在的话)包含有效原始数据
                return false;
            }

            // 替换原有文件
            try {
                // If a step fails between these two moves, the main file is absent but .alt
                // remains. GetFilePathForLoading then recovers it on the next load. After a
                // successful save, the previous version stays as .del until the next save.
                if (File.Exists(file_path)) {
                    File.Move(file_path, file_path_del); // now that 'file_path' is invalid
                }
                File.Move(file_path_alt, file_path);    // now that 'file_path' is valid
            } catch (Exception) {
                result = false;
            }

            return result;
        }

        // 写入 ITransactionDataTable 中的内容
        public Boolean SaveText(ITransactionDataTable data_table)
        {
            Boolean result = true;
            string file_path = Path.Combine(dir_.FullName, file_name_);
            // 'file_path' + ".alt" 有效期间:正在写入/写入完成后替换原有文件之前
            string file_path_alt = file_path + ".alt";
            // 'file_path' + ".del" 有效期间:替换原有文件到删除原有文件之前
            string file_path_del = file_path + ".del";

            // 写入文件
            try {
                if (File.Exists(file_path_del)) {
                    File.Move(file_path_del, file_path_alt);
                }
                data_table.WriteText(file_path_alt);
            } catch (Exception) {
                // IO错误，只有备份文件(如果存在的话)包含有效原始数据
                return false;
            }

            // 替换原有文件
            try {
                if (File.Exists(file_path)) {
                    File.Move(file_path, file_path_del); // now that 'file_path' is invalid
                }
                File.Move(file_path_alt, file_path);    // now that 'file_path' is valid
            } catch (Exception) {
                result = false;
            }

            return result;
        }

        // 自身目录
        protected DirectoryInfo dir_;

        // 文件名
        protected string file_name_;
    }
}
