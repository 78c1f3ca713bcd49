/*
 * Models prompts for the UI: message boxes and action sheets placed in one shared observable
 * collection, each reporting back through the Answered event when an answer is assigned. Factories
 * fill in the texts and fall back to Languages defaults for the title and buttons. The Add methods
 * hand the insert to DeviceExtension.BeginInvokeOnMainThreadIfRequired and return the same object.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace PelvoTia
{
    public abstract class Interaction
    {
        public event EventHandler Answered;

        protected Interaction() { }

        /// <summary>
        /// The shared list is created once, before any static member is used, so Add never finds it
        /// null.
        /// </summary>
        static Interaction() 
        {
            Interactions = new ObservableCollection<Interaction>();
        }

        public static ObservableCollection<Interaction> Interactions { get; private set; }

        public static Interaction Add(Interaction message)
        {
            DeviceExtension.BeginInvokeOnMainThreadIfRequired(() => Interactions.Add(message));
            return message;
        }

        protected void OnAnswered()
        {
            // The event carries EventArgs.Empty, so the answer has to be read from the sender's
            // Answer property.
            if (Answered != null)
                Answered(this, EventArgs.Empty);
        }

        public string Text { get; protected set; }

        public string Title { get; protected set; }

        public string ButtonOK { get; protected set; }

        public string ButtonCancel { get; protected set; }

        public object Data { get; set; }
    }

    public class Message : Interaction
    {
        protected Message() { }

        /// <summary>
        /// Lets a plain string stand where a Message is expected; the result gets the Info title
        /// and OK button but is not added to Interactions.
        /// </summary>
        public static implicit operator Message(string message)
        {
            return Create(message);
        }

        public static new Message Add(Message message)
        {
            Interaction.Add(message);
            return message;
        }

        /// <summary>
        /// A null ButtonCancel marks a plain notice with a single button; CreateQuestion is the
        /// variant that fills one.
        /// </summary>
        public static Message Create(string text, string title = null, string buttonOK = null)
        {
            return new Message { 
                Text = text,
                Title = title ?? Languages.Info, 
                ButtonOK = buttonOK ?? Languages.OK,
                ButtonCancel = null
            };
        }

        public static Message CreateQuestion(string text, string title = null, string buttonOK = null, string buttonCancel = null)
        {
            return new Message { 
                Text = text,
                Title = title ?? Languages.Info, 
                ButtonOK = buttonOK ?? Languages.OK, 
                ButtonCancel = buttonCancel ?? Languages.Cancel 
            };
        }

        bool? answer;

        public bool? Answer
        {
            get 
            { 
                return answer;
            }
            // Every assignment raises Answered, even when the value is unchanged or null.
            set
            {
                answer = value;
                OnAnswered();
            }
        }
    }

    public class ActionSheet : Interaction
    {
        protected ActionSheet() { }

        public static new ActionSheet Add(ActionSheet message)
        {
            Interaction.Add(message);
            return message;
        }

        /// <summary>
        /// Texts holds the choices; Destroy stays null when not given, unlike the title and cancel
        /// defaults.
        /// </summary>
        public static ActionSheet Create(object[] texts, string title = null, string buttonCancel = null, string destroy = null)
        {
            return new ActionSheet
            {
                Texts = texts,
                Title = title ?? Languages.Info,
                ButtonCancel = buttonCancel ?? Languages.Cancel,
                Destroy = destroy
            };
        }

        string answer;

        public string Answer
        {
            get
            {
                return answer;
            }
            // As with Message, each assignment raises Answered, whatever the value.
            set
            {
                answer = value;
                OnAnswered();
            }
        }

        public object[] Texts { get; protected set; }

        public string Destroy { get; protected set; }
    }
}
