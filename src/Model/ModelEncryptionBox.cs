/*
 * Validates a pair of codes that must be 16 to 32 characters long and identical, and exposes the
 * results to bindings through INotifyDataErrorInfo. Each setter stores its value, checks its
 * length and then its equality with the other code. It then records or removes a one-message error
 * list in the errors dictionary through SetErrors or ClearErrors, which also update NumberOfErrors
 * and raise ErrorsChanged. The MAMPSettings instance passed to the constructor is held in
 * dataMAMP; this class only stores it.
 */
namespace BRADEZO.Model
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    public class ModelEncryptionBox : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public ModelEncryptionBox(MAMPSettings data)
        {
            dataMAMP = data;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Maps a property name to its current messages; each property holds at most one list with
        /// one message, so Count is 0, 1 or 2.
        /// </summary>
        private Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        private string _FirstCode;
        /// <summary>
        /// Checks run in order and the first failure wins: 15 characters gives the minimum error,
        /// 33 gives the maximum error, and a 20-character value that differs from SecondCode gives
        /// the match error. Only when the length is 16 to 32 and the value equals SecondCode are
        /// errors cleared on both properties. Assigning null skips validation and leaves any
        /// earlier error in place.
        /// </summary>
        public string FirstCode
        {
            get { return _FirstCode; }
            set
            {
                _FirstCode = value;
                if (_FirstCode != null)
                {
                    if (_FirstCode.Length < 16)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("The minimum is 16 characters.");
                        SetErrors("FirstCode", myErrors);
                    }
                    else if (_FirstCode.Length > 32)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("The maximum is 32 characters.");
                        SetErrors("FirstCode", myErrors);
                    }
                    else if (_FirstCode != _SecondCode)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("Passwords need to match.");
                        SetErrors("FirstCode", myErrors);
                    }
                    else
                    {
                        ClearErrors("FirstCode");

                        if (_FirstCode == _SecondCode)
                            ClearErrors("SecondCode");
                    }
                }

                OnPropertyChanged("FirstCode");
            }
        }
        private string _SecondCode;
        /// <summary>
        /// Mirrors FirstCode's checks; a mismatch here marks only SecondCode, so FirstCode keeps
        /// whatever error it had until one of the two codes is set to a matching value.
        /// </summary>
        public string SecondCode
        {
            get { return _SecondCode; }
            set
            {
                _SecondCode = value;
                if (_SecondCode != null)
                {
                    if (_SecondCode.Length < 16)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("The minimum is 16 characters.");
                        SetErrors("SecondCode", myErrors);
                    }
                    else if (_SecondCode.Length > 32)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("The maximum is 32 characters.");
                        SetErrors("SecondCode", myErrors);
                    }
                    else if (_FirstCode != _SecondCode)
                    {
                        List<string> myErrors = new List<string>();
                        myErrors.Add("Passwords need to match.");
                        SetErrors("SecondCode", myErrors);
                    }
                    else
                    {
                        ClearErrors("SecondCode");

                        if (_FirstCode == _SecondCode)
                            ClearErrors("FirstCode");
                    }
                }

                OnPropertyChanged("SecondCode");
            }
        }
        int _NumberOfErrors;
        /// <summary>
        /// Counts the properties currently in error, not the messages; SetErrors and ClearErrors
        /// keep it in step with the dictionary.
        /// </summary>
        public int NumberOfErrors
        {
            get { return _NumberOfErrors; }
            set
            {
                _NumberOfErrors = value;
                OnPropertyChanged("NumberOfErrors");
            }
        }
        private MAMPSettings _dataMAMP;
        public MAMPSettings dataMAMP
        {
            get { return _dataMAMP; }
            set
            {
                _dataMAMP = value;
                OnPropertyChanged("dataMAMP");
            }
        }
		protected void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
        
        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, which is why the old entry is removed first;
        /// the new list replaces any earlier one.
        /// </summary>
        private void SetErrors(string propertyName, List<string> propertyErrors)
        {
            // Clear any errors that already exist for this property.
            errors.Remove(propertyName);
            // Add the list collection for the specified property.
            errors.Add(propertyName, propertyErrors);
            // Raise the error-notification event.
            NumberOfErrors = errors.Count;

            // NumberOfErrors is updated before ErrorsChanged fires, so handlers see the new count.
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void ClearErrors(string propertyName)
        {
            // Remove the error list for this property.
            errors.Remove(propertyName);
            //Raise the error-notification event.
            NumberOfErrors = errors.Count;

            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A null or empty name returns every stored list, so each enumerated item is a
        /// List&lt;string&gt; rather than a message; a property with no recorded errors yields
        /// null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // Provide all the error collections.
                return errors.Values;
            }
            else
            {
                if (errors.ContainsKey(propertyName))
                {
                    // Provide the error collection for the requested property
                    // (if it has errors).
                    return errors[propertyName];
                }
                else
                {
                    return null;
                }
            }
        }
        // Indicates whether the entity has any errors.
        public bool HasErrors
        {
            // HasErrors raises no PropertyChanged of its own; NumberOfErrors changes with the same
            // dictionary and does notify.
            get { return errors.Count > 0; }
        }
    }
}
