// Part of the Android host stand-in: the screen and the touches, as text. Each line typed on standard
// input is one touch, run on the main thread:
//   show          prints the texts of the page on top (toolbar items in brackets)
//   tap TEXT      taps the toolbar item, button, alert button or list row showing TEXT; a row with
//                 a switch has it switched
//   type TEXT     types TEXT into the page's entry
//   back          the back key
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    static class Screen
    {
        static Application application;
        static AlertArguments alert;

        internal static void Start(Application app)
        {
            application = app;
            // Xamarin.Forms on Android shows a dialog for this message. This stub only prints the
            // alert and keeps its arguments, so that a later "tap" of one of its button texts
            // answers it.
            MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (page, arguments) =>
            {
                alert = arguments;
                Console.WriteLine("alert: {0} / {1} [{2}] [{3}]", arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel);
            });
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string input = line.Trim();
                    Looper.Post(() => Touch(input));
                }
            }) { IsBackground = true }.Start();
        }

        static Page Top
        {
            get
            {
                Page page = application.MainPage;
                return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
            }
        }

        static void Touch(string input)
        {
            string command = input.Split(' ')[0];
            string text = input.Substring(command.Length).Trim();
            switch (command)
            {
                case "show":
                    Console.WriteLine("== {0}: {1}", Top.GetType().Name, Top.Title);
                    Console.WriteLine(string.Join(" ", Top.ToolbarItems.Select(x => "[" + x.Text + "]")));
                    foreach (string line in Texts(Top))
                        Console.WriteLine(line);
                    break;
                case "tap":
                    Tap(text);
                    break;
                case "type":
                    Element entry = Views(Top).FirstOrDefault(x => x is Entry);
                    if (entry != null)
                        ((Entry)entry).Text = text;
                    break;
                case "back":
                    Top.Navigation.PopAsync();
                    break;
                default:
                    Console.WriteLine("show | tap TEXT | type TEXT | back");
                    break;
            }
        }

        static void Tap(string text)
        {
            if (alert != null && (text == alert.Accept || text == alert.Cancel))
            {
                AlertArguments arguments = alert;
                alert = null;
                arguments.SetResult(text == arguments.Accept);
                return;
            }
            ToolbarItem toolbarItem = Top.ToolbarItems.FirstOrDefault(x => x.Text == text);
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return;
            }
            foreach (Element element in Views(Top))
            {
                if (element is Button button && button.Text == text)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                if (element is View row && row.Parent is ViewCell && Views(row).Any(x => x is Label label && label.Text == text))
                {
                    foreach (TapGestureRecognizer recognizer in row.GestureRecognizers.OfType<TapGestureRecognizer>())
                        recognizer.SendTapped(row);
                    foreach (Switch toggle in Views(row).OfType<Switch>())
                        toggle.IsToggled = !toggle.IsToggled;
                    return;
                }
            }
            Console.WriteLine("nothing shows " + text);
        }

        /// <summary>
        /// The visible elements below one, with a row made from its list's template for each item.
        /// </summary>
        static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is ListView list && list.ItemsSource != null)
                children = list.ItemsSource.Cast<object>().Select(item =>
                {
                    ViewCell cell = (ViewCell)list.ItemTemplate.CreateContent();
                    cell.Parent = list;
                    cell.BindingContext = item;
                    return (Element)cell.View;
                }).ToList();
            foreach (Element child in children)
                foreach (Element view in Views(child))
                    yield return view;
        }

        static IEnumerable<string> Texts(Page page)
        {
            foreach (Element element in Views(page))
            {
                if (element is Label label)
                    yield return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(x => x.Text)) : label.Text;
                else if (element is Button button)
                    yield return "<" + button.Text + ">";
                else if (element is Entry entry)
                    yield return "[" + entry.Text + "]";
                else if (element is Switch toggle)
                    yield return toggle.IsToggled ? "(on)" : "(off)";
            }
        }
    }
}
