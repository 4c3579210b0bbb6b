/*
 * Holds the selected PHP version and cache IDs alongside collections of available PHP versions and
 * cache versions for binding. The constructor creates both collections empty, so they start
 * non-null. Only the two ID setters raise PropertyChanged; replacing either collection through its
 * auto-property raises nothing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BRADEZO.Model
{
    public class ModelPHPdata : INotifyPropertyChanged
    {
        private int _PHPCacheID;
        public int PHPCacheID
        {
            get { return _PHPCacheID; }
            set
            {
                _PHPCacheID = value;
                OnPropertyChanged("PHPCacheID");
            }
        }
        private int _PHPVersionID;
        public int PHPVersionID
        {
            get { return _PHPVersionID; }
            set
            {
                _PHPVersionID = value;
                OnPropertyChanged("PHPVersionID");
            }
        }
        public ObservableCollection<PHPVersion> phpVersions { get; set; }
        public ObservableCollection<PHPCacheVersions> phpCaches { get; set; }
    
        
        public ModelPHPdata()
        {
            phpVersions = new ObservableCollection<PHPVersion>();
            phpCaches = new ObservableCollection<PHPCacheVersions>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Copies the delegate to a local before the null check, so a concurrent unsubscribe cannot
		/// leave it null between the check and the call.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
    }
}
