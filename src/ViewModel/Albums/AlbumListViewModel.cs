using System.Collections.Generic;
using MVCMongo.Entities;

namespace MVCMongo.ViewModel.Albums
{
    public class AlbumListViewModel
    {
        public Album Album { get; set; }
        public List<Photos> Photos { get; set; }
    }
}
