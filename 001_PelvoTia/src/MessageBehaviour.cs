/*
 * Shows Message and ActionSheet entries from the shared Interaction.Interactions collection as
 * dialogs on the attached page, then stores each answer and removes the entry. Attaching processes
 * whatever is already queued, and every later Add to the collection processes just the new items.
 * Nothing is shown while no page is attached. Action sheets can nest: an entry in Texts that is a
 * tuple of a label and child items opens a submenu, and Cancel steps back up one level.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
namespace PelvoTia
{
	public class MessageBehaviour : Behavior<Page>
	{
		public MessageBehaviour()
		{
			// Subscribes at construction, so additions before attach arrive but are skipped
			// because view is still null.
			Interaction.Interactions.CollectionChanged += MessageBehaviour_CollectionChanged;
		}



		protected override async void OnAttachedTo(Page bindable)
		{
			base.OnAttachedTo(bindable);
			view = bindable;
			await ProcessMessages(Interaction.Interactions);
		}

		protected override void OnDetachingFrom(Page bindable)
		{
			base.OnDetachingFrom(bindable);
			view = null;
		}



		Page view;

		async void MessageBehaviour_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				try
				{
					await ProcessMessages(e.NewItems);
				}
				catch(NullReferenceException)
				{ }
			}
		}


		async Task ProcessMessages(IEnumerable list)
		{
			if (view != null)
			{
				// Copies to a list first because the Remove call below changes Interactions, which
				// may be the collection being enumerated.
				foreach (var message in list.OfType<Message>().ToList())
				{
					// Without a cancel button the alert has one button, and the answer is always
					// true.
					if (message.ButtonCancel != null)
					{
						var answer = await view.DisplayAlert(message.Title, message.Text, message.ButtonOK, message.ButtonCancel);
						message.Answer = answer;
					}
					else
					{
						await view.DisplayAlert(message.Title, message.Text, message.ButtonOK);
						message.Answer = true;
					}
					Interaction.Interactions.Remove (message);

				}
				foreach (ActionSheet message in list.OfType<ActionSheet>().ToList())
				{
					var objects = message.Texts;
					var hierarchy = new Stack<Tuple<string, object[]>>();
					// The null entry marks the top level; popping it sets objects to null and ends
					// the loop.
					hierarchy.Push(null);
					string answer;
					string title = message.Title;
					do
					{
						await Task.Delay(100);
						var menus = objects.OfType<Tuple<string, object[]>>();
						var buttons = objects.Select(x => x as string ?? ((Tuple<string, object[]>)x).Item1).ToArray();
						answer = await view.DisplayActionSheet(title, message.ButtonCancel, message.Destroy, buttons);
						// For example: choosing submenu "A" pushes the top level, Cancel pops back
						// to it, and a second Cancel pops null, so the answer becomes the cancel
						// text or null.
						if (answer == message.ButtonCancel || answer == null)
						{
							var prev = hierarchy.Pop();
							if (prev != null)
							{
								title = prev.Item1;
								objects = prev.Item2;
							}
							else
								objects = null;
						}
						else
						{
							hierarchy.Push(Tuple.Create(title, objects));
							var select = menus.FirstOrDefault(x => x.Item1 == answer);
							// Picking a plain string finds no tuple, so objects becomes null and
							// that string is the answer.
							objects = select == null ? null : select.Item2;
							title = answer;
						}

					} while (objects != null);
					message.Answer = answer;
					Interaction.Interactions.Remove (message);
				}
			}
		}
	}
}
