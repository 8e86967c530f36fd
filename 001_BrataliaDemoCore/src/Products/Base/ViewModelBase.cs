using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bratalia.Demo.Core.Products.Base
{
    /// <summary>
    /// Maps string keys from the view to actions registered in ConfigureActions.
    /// </summary>
    public abstract class ViewModelBase : ObservableRecipient
    {
        // save call back action to dictionary, generally be used in method table.
        protected readonly Dictionary<string, Action> _actions = new();

        protected ViewModelBase()
        {
            // Configure actions in derived classes
            ConfigureActions();
        }

        /// <summary>
        /// Method to configure action mapping - implemented in derived classes
        /// </summary>
        protected virtual void ConfigureActions()
        {
            // Implemented in derived classes 
        }

        // The actual interface method to dispatch the action
         public virtual void SettingSelected (object parameter)
        {
                       
            try
            {
                var parameterName = parameter?.ToString();
                if (parameterName != null)
                {
                    string actionKey = parameterName;
                    // "NAME:ON" maps to "NAME_EN" and any other second part to "NAME_DIS"; a value
                    // with more than one colon is used as the key unchanged.
                    if (parameterName.Contains(":"))
                    {
                       var parts = parameterName.Split(':');
                       if (parts.Length == 2)
                       {
                          actionKey = (parts[1] == "ON") ? $"{parts[0]}_EN": $"{parts[0]}_DIS";
                       }
                    }

                    if (_actions.TryGetValue(actionKey, out var action))
                    {
                       // Runs on a thread-pool thread without awaiting, so exceptions from the
                       // action do not reach this catch.
                       Task.Run(() => action());
                    }
                    else
                    {
                       throw new ArgumentException($"Unknown setting key: {actionKey}");
                    }                     
                }
                else
                {
                    throw new ArgumentException($"Invalid parameter: {parameter}");
                }
            }
            catch(Exception)
            {
            }
            
        }
    }
}
