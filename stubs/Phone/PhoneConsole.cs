// Stand-in for the phone's screen and touch input: what the phone would show is printed, and the
// user's answer to a prompt (a dialog, the fingerprint sensor, a picker) is the next input line.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Phone
{
    public static class PhoneConsole
    {
        static readonly object Gate = new object();
        static readonly Queue<string> Answers = new Queue<string>();
        static TaskCompletionSource<string> _question;

        public static TextWriter Out { get; set; } = System.Console.Out;

        /// <summary>True while a prompt waits for the user's answer.</summary>
        public static bool Waiting { get { lock (Gate) { return _question != null; } } }

        public static void Show(string text) => Out.WriteLine("[phone] " + text);

        /// <summary>Shows a prompt and returns the user's answer: the next line given to Answer.</summary>
        public static Task<string> Ask(string prompt)
        {
            Show(prompt);
            lock (Gate)
            {
                if (Answers.Count > 0)
                {
                    return Task.FromResult(Answers.Dequeue());
                }
                _question = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _question.Task;
            }
        }

        /// <summary>Answers the waiting prompt, or keeps the answer for the next one.</summary>
        public static void Answer(string line)
        {
            TaskCompletionSource<string> question;
            lock (Gate)
            {
                question = _question;
                _question = null;
                if (question == null)
                {
                    Answers.Enqueue(line);
                    return;
                }
            }
            question.SetResult(line);
        }
    }
}
