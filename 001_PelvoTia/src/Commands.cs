/*
 * Command helpers for bindings: a parameter object for save and load commands, a Command whose
 * delegate returns a Task, and a holder for a result value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelvoTia
{
    // Parameter for Save/Load command
    public class LoadCommandParameters
    {
        public bool SettingsOnly { get; set; }
        public Document Document { get; set; }
    }

    // command with async execution
    public class CommandAsync : Command
    {
        private readonly Func<object, Task> execute;
        /// <summary>
        /// The base Command starts the delegate without awaiting it, while the stored copy lets
        /// ExecuteAsync callers await the same work.
        /// </summary>
        public CommandAsync(Func<Task> execute)
            : base(() => { execute(); })
        {
            // Adapts the parameterless delegate so that ExecuteAsync can pass a parameter it
            // ignores.
            this.execute = o => execute();
        }

        public CommandAsync(Func<object, Task> execute)
            : base(o => { execute(o); })
        {
            this.execute = execute;
        }

        public Task ExecuteAsync()
        {
            return this.execute(null);
        }

        public Task ExecuteAsync(object parameter)
        {
            return this.execute(parameter);
        }
    }

    public class CommandReturnValue<T>
    {
        public T Value { get; set; }
    }
}
