using EasyVideoWin.Model;
using EasyVideoWin.SdkWrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EasyVideoWin.ViewModel
{
    /// <summary>
    /// A device list of the engine shown a page at a time: the rows of the page (padded with
    /// placeholders so every page keeps its size), one dot per page and the page buttons.
    /// </summary>
    abstract class DeviceSelectorViewModel : ViewModelBase
    {
        private const int PAGE_SIZE = 4;
        private List<string> _devices;
        private int _page;

        public ObservableCollection<AudioDeviceItem> Items { get; } = new ObservableCollection<AudioDeviceItem>();
        public ObservableCollection<PageDot> PageDots { get; } = new ObservableCollection<PageDot>();
        public RelayCommand PageLeftCommand { get; }
        public RelayCommand PageRightCommand { get; }

        protected DeviceSelectorViewModel()
        {
            PageLeftCommand = new RelayCommand(parameter => ShowPage(_page - 1));
            PageRightCommand = new RelayCommand(parameter => ShowPage(_page + 1));
        }

        protected abstract IEnumerable<string> GetDevices();
        protected abstract string GetCurrentDevice();
        protected abstract void SetDevice(string name);

        /// <summary>
        /// Reads the devices again and opens the page that holds the current one.
        /// </summary>
        protected void Refresh()
        {
            _devices = GetDevices().ToList();
            PageDots.Clear();
            int pageCount = Math.Max(1, (_devices.Count + PAGE_SIZE - 1) / PAGE_SIZE);
            for (int i = 0; i < pageCount; i++)
            {
                PageDots.Add(new PageDot());
            }
            int current = _devices.IndexOf(GetCurrentDevice());
            ShowPage(current < 0 ? 0 : current / PAGE_SIZE);
        }

        private void ShowPage(int page)
        {
            if (page < 0 || page >= PageDots.Count)
            {
                return;
            }
            _page = page;
            string current = GetCurrentDevice();
            Items.Clear();
            for (int i = page * PAGE_SIZE; i < (page + 1) * PAGE_SIZE; i++)
            {
                var item = new AudioDeviceItem();
                if (i < _devices.Count)
                {
                    item.Name = _devices[i];
                    item.OriginalName = _devices[i];
                    item.Selected = _devices[i] == current;
                }
                else
                {
                    item.PlaceHolder = true;
                }
                Items.Add(item);
            }
            for (int i = 0; i < PageDots.Count; i++)
            {
                PageDots[i].Active = i == page;
            }
        }

        /// <summary>
        /// Sets the device of the row at index on the current page in the engine; -1 (selection
        /// cleared) and placeholder rows change nothing.
        /// </summary>
        public void SelectItem(int index)
        {
            if (index < 0 || index >= Items.Count || Items[index].PlaceHolder)
            {
                return;
            }
            SetDevice(Items[index].OriginalName);
            foreach (var item in Items)
            {
                item.Selected = item == Items[index];
            }
        }
    }

    class CameraSelectorViewModel : DeviceSelectorViewModel
    {
        public CameraSelectorViewModel()
        {
            Refresh();
        }

        protected override IEnumerable<string> GetDevices()
        {
            return ConfigManager.Instance.GetCameras();
        }

        protected override string GetCurrentDevice()
        {
            return ConfigManager.Instance.GetCurrentCamera();
        }

        protected override void SetDevice(string name)
        {
            ConfigManager.Instance.SetCamera(name);
        }
    }
}
