/*
 * Describes one entry in the navigation menu: a bindable name and description, an optional target
 * page type, and a command with its parameter. When no command or parameter is set, the option
 * falls back to the menu view model's navigate command and to itself, so a bare option navigates
 * to itself when invoked. Static fields hold shared instances that other code compares against by
 * reference, as MenuViewModel does with Logout.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows.Input;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.ViewModels
{
    public class MenuOption : ObservableObject, IPage
    {
        string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.Set(ref this.name, value, "Name");
            }
        }

        string description;
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.Set(ref this.description, value, "Description"); 
            }
        }

        ICommand command;
        public ICommand Command
        {
            set
            {
                this.command = value;
            }
            get
            {
                // The fallback is read from ViewModelLocator.Menu on each get and is never stored
                // in the field.
                return this.command != null ? this.command : ViewModelLocator.Menu.NavigateToMenuItemCommand;
            }
        }

        
        object commandParameter;
        public object CommandParameter
        {
            set
            {
                this.commandParameter = value;
            }
            get
            {
                // Returning the option itself lets NavigateToMenuItemCommand know which entry was
                // chosen.
                return this.commandParameter != null ? this.commandParameter : this;
            }
        }

        public Type PageType { get; set; }

        public static MenuOption Settings;
        public static MenuOption About;
        public static MenuOption Logout;
        public static MenuOption Queue;
        public static MenuOption ShareUsingMeldaRix;
        public static MenuOption ShareUsingMail;
        public static MenuOption ShareByEmail;
        public static MenuOption ShareByCopyLink;
        public static MenuOption AddPeopleToFolder;

        public MenuOption()
        {

        }
        public MenuOption(string name, Type pageType = null)
        {
            this.Name = name;
            this.PageType = pageType;
        }

        public MenuOption(string name, string description, Type pageType = null)
        {
            this.Name = name;
            this.Description = description;
            this.PageType = pageType;
        }
    }

    public class MenuOptionQueue :MenuOption
    {
        public int Active { get; set; }

        public MenuOptionQueue()
        {
        }
    }
}
