using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DaltaDor.Core.ViewModels;
using DaltaDor.Core.ViewModels.GameSteps;
using SkiaSharp;
using Xamarin.Forms;
using Size = Xamarin.Forms.Size;

namespace DaltaDor.Core.Game
{
    /// <summary>
    /// A sliding puzzle cut from a word's picture: grid.Width by grid.Height places, the last of
    /// them empty at the start; a tile next to the empty place slides into it.
    /// </summary>
    public class Puzzle : NotifiedModel
    {
        // The number of random slides that mix the tiles; every slide is legal, so the puzzle
        // stays solvable.
        private const int MixSlidesCount = 200;

        private readonly Random _random = new Random();
        private readonly string _imageUrl;
        private readonly System.Drawing.Size _grid;
        private readonly Size _itemSize;
        private PuzzleItemViewModel _emptyItem;

        public Puzzle(string imageUrl, System.Drawing.Size grid, Size puzzleSize, Size itemSize)
        {
            _imageUrl = imageUrl;
            _grid = grid;
            _itemSize = itemSize;
            Size = puzzleSize;
        }

        public Size Size { get; }

        /// <summary>
        /// The tiles in their current places, row by row; the empty place is an item without an
        /// image.
        /// </summary>
        public ObservableCollection<PuzzleItemViewModel> Items { get; } = new ObservableCollection<PuzzleItemViewModel>();

        public void InitItems()
        {
            ClearItems();

            var count = _grid.Width * _grid.Height;
            var items = new List<PuzzleItemViewModel>();
            using (var picture = LoadPicture())
            {
                var tileWidth = picture.Width / _grid.Width;
                var tileHeight = picture.Height / _grid.Height;
                for (var index = 0; index < count - 1; index++)
                {
                    var rect = SKRectI.Create(index % _grid.Width * tileWidth, index / _grid.Width * tileHeight, tileWidth, tileHeight);
                    var bytes = EncodeTile(picture, rect);
                    items.Add(new PuzzleItemViewModel(index, ImageSource.FromStream(() => new MemoryStream(bytes)), _itemSize));
                }
            }

            _emptyItem = new PuzzleItemViewModel(count - 1, null, _itemSize);
            items.Add(_emptyItem);

            MixItems(items);

            foreach (var item in items)
                Items.Add(item);
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// Slides the tile into the empty place when it is next to it; any other tap, the empty
        /// place's included, changes nothing.
        /// </summary>
        public void HandleClick(PuzzleItemViewModel item)
        {
            if (item == null || item == _emptyItem)
                return;

            var index = Items.IndexOf(item);
            var emptyIndex = Items.IndexOf(_emptyItem);
            if (index < 0 || emptyIndex < 0 || !AreNeighbours(index, emptyIndex))
                return;

            Swap(Items, index, emptyIndex);
        }

        public bool IsCompleted()
        {
            return Items.Count > 0 && IsSolved(Items);
        }

        private SKImage LoadPicture()
        {
            var resourceName = "Images." + _imageUrl;
            using (var stream = typeof(Puzzle).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new InvalidOperationException($"The picture {resourceName} is not embedded in DaltaDor.Core.");
                using (var data = SKData.Create(stream))
                {
                    return SKImage.FromEncodedData(data)
                           ?? throw new InvalidOperationException($"The picture {resourceName} can't be decoded.");
                }
            }
        }

        private static byte[] EncodeTile(SKImage picture, SKRectI rect)
        {
            using (var tile = picture.Subset(rect))
            using (var data = tile.Encode(SKEncodedImageFormat.Png, 100))
            {
                return data.ToArray();
            }
        }

        /// <summary>
        /// Mixes the solved tiles by random legal slides of the empty place, never undoing the
        /// slide just made, and goes on while the result is still solved.
        /// </summary>
        private void MixItems(IList<PuzzleItemViewModel> items)
        {
            var emptyIndex = items.Count - 1;
            var previousIndex = -1;
            var slides = 0;
            while (slides < MixSlidesCount || IsSolved(items))
            {
                var candidates = Enumerable.Range(0, items.Count)
                    .Where(index => index != previousIndex && AreNeighbours(index, emptyIndex))
                    .ToList();
                var index = candidates[_random.Next(candidates.Count)];
                Swap(items, index, emptyIndex);
                previousIndex = emptyIndex;
                emptyIndex = index;
                slides++;
            }
        }

        private bool AreNeighbours(int first, int second)
        {
            int firstRow = first / _grid.Width, firstColumn = first % _grid.Width;
            int secondRow = second / _grid.Width, secondColumn = second % _grid.Width;
            return (firstRow == secondRow && Math.Abs(firstColumn - secondColumn) == 1)
                   || (firstColumn == secondColumn && Math.Abs(firstRow - secondRow) == 1);
        }

        private static bool IsSolved(IList<PuzzleItemViewModel> items)
        {
            return items.Select((item, place) => item.Index == place).All(inPlace => inPlace);
        }

        private static void Swap(IList<PuzzleItemViewModel> items, int first, int second)
        {
            var tmp = items[first];
            items[first] = items[second];
            items[second] = tmp;
        }
    }
}
