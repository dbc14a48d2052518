namespace MediaController.Common
{
    /// <summary>
    /// One entry of a renderer's playlist. ListIndex keeps the order the item was added in.
    /// </summary>
    public class PlayListItem
    {
        private LibraryContainer _libraryContainer;
        private PlayListItemPosition _currentPosition = new PlayListItemPosition();

        public LibraryContainer LibraryContainer { get { return _libraryContainer; } }
        public int ListIndex { get; set; }
        public bool IsValid { get { return _libraryContainer != null; } }
        public PlayListItemPosition CurrentPosition { get { return _currentPosition; } }

        public PlayListItem(LibraryContainer libraryContainer, int listIndex)
        {
            _libraryContainer = libraryContainer;
            ListIndex = listIndex;
        }
    }
}
