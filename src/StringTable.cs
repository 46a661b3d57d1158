/*
 * Holds sample prompts as two static string arrays, one Chinese and one English. The constructor
 * does nothing, so callers read the arrays directly through the class.
 */
using System.Collections.Generic;

namespace Effidit
{
  public class StringTable {
    public StringTable() {
    }
    /// <summary>
    /// Several Chinese entries contain tab characters, some leading or doubled; they are kept
    /// exactly as written.
    /// </summary>
    public static string[] ChsPromptArray = {
    "列出一些形容春暖花开的成语，并给出解释",
    "写一篇关于人工智能的文章",
    "写一首关于梅花的现代诗",
    "写一篇桂林游记",
    "介绍一下佛跳墙的做法",
    "以“探讨青春记忆的珍贵和影响”为主题，撰写一篇文章，形象生动的描述出回忆青春里的美好和难忘。",
    "写一个科幻故事，主角是小明，故事发生在Effidit宇宙",
    "有关大学生该不该恋爱，请从正反两方面分别论述",
    "写一篇《红楼梦》读后感",
    "写一封情书",
    "\t月光、流淌、河流",
    "写出10个句子\t冬日、阳光",
    "写一首现代诗\t\t春天的你",
    "\t\t北京是一座",
    };

    public static string[] EnPromptArray = {
      "List some English words and phrases that convey happiness.",
      "Write a paragraph expressing the importance of online privacy.",
      "Write a movie review of the movie Inception.",
      "Write a report outlining the benefits of solar energy.",
      "Write a story about a man who finds out he has superpowers.",
      "Write a biography of Albert Einstein.",
      "Write a poem about spring.",
      "Write a short article summarizing the benefits of iPhone.",
      "Explain why writing clear user instructions is important",
      "Write me a love letter",
      "Why do kids believe in God but not Harry Potter?",
    };
  }
}
