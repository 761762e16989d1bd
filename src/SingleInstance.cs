using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace AntivirusProject
{
    /// <summary>
    /// Keeps one instance of the application for each user. A named mutex tells the first
    /// instance; a later one hands its command line to the first through a named pipe and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                Thread listener = new Thread(Listen);
                listener.IsBackground = true;
                listener.Start(name);
            }
            else
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (StreamWriter writer = new StreamWriter(pipe))
                    {
                        writer.Write(String.Join("\n", Environment.GetCommandLineArgs()));
                    }
                }
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            singleInstanceMutex.ReleaseMutex();
            singleInstanceMutex.Close();
        }

        /// <summary>
        /// Takes one later instance's command line at a time, for as long as the program runs,
        /// and hands it to the application on its UI thread.
        /// </summary>
        private static void Listen(object name)
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream((string)name, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    string[] args = new StreamReader(pipe).ReadToEnd().Split('\n');
                    Application.Current.Dispatcher.Invoke(new Action(delegate()
                    {
                        ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
                    }));
                }
            }
        }
    }
}
