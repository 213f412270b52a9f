/*
 * Tracks the asset download for one selected mission and shows its progress or error. Setting
 * SelectedMission requests each required airplane that isn't ready and records it in
 * _downloadingPlanes. Update then polls every frame, summing bundle sizes from App.Bundles into a
 * progress bar and label. Once the mission reports ready, EventMissionIsReady is raised and the
 * selection is cleared, which hides the panel on the next update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionDownloadStatus : MonoBehaviour
{
    [SerializeField]
    private GameObject _root;

    [SerializeField]
    private GameObject _progressRoot;
    [SerializeField]
    private UIProgressBar _progressBar;
    [SerializeField]
    private UILabel _progressLabel;

    [SerializeField]
    private GameObject _errorRoot;
    [SerializeField]
    private GameObject _errorNoConnectionLabel;
    [SerializeField]
    private GameObject _errorDownloadLabel;

    private MissionData _selectedMission;
    private List<AirplaneData> _downloadingPlanes = new List<AirplaneData>();

    public event Action<MissionData> EventMissionIsReady;

    public MissionData SelectedMission
    {
        get
        {
            return _selectedMission;
        }
        set
        {
            // Assigning the same mission again does nothing, so downloads are not requested again.
            if (_selectedMission == value)
            {
                return;
            }

            _selectedMission = value;

            Setup();

            UpdateUI();
        }
    }

    void Setup()
    {
        // Cleared first so that a new selection, or null, never keeps the previous mission's
        // planes.
        _downloadingPlanes.Clear();

        if (_selectedMission == null)
        {
            return;
        }

        if (_selectedMission.IsReady)
        {
            if (EventMissionIsReady != null)
            {
                EventMissionIsReady(_selectedMission);
            }
            // Cleared after the event is raised, so it is raised once and the next UpdateUI hides
            // the panel.
            _selectedMission = null;
            return;
        }

        foreach (var airplane in _selectedMission.RequiredAssets)
        {
            if (!airplane.IsReady && !_downloadingPlanes.Contains(airplane))
            {
                airplane.Request();
                _downloadingPlanes.Add(airplane);
            }
        }
    }

    void Update()
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        if (_selectedMission == null)
        {
            _root.SetActive(false);
            return;
        }
        else if (_selectedMission.IsReady)
        {
            if (EventMissionIsReady != null)
            {
                EventMissionIsReady(_selectedMission);
            }
            _selectedMission = null;
            return;
        }

        long totalSize = 0;
        long readySize = 0;
        bool noErrors = true;
        foreach (var airplane in _downloadingPlanes)
        {
            var bundleState = App.Bundles.GetAirplaneState(airplane);

            // Negative statuses are errors. The first one switches to the error view, picks the
            // no-connection text when that is the cause, and stops summing.
            if (bundleState.CurrentStatus >= 0)
            {
                readySize += bundleState.ReadySize;
                totalSize += bundleState.TotalSize;
            }
            else
            {
                _progressRoot.SetActive(false);
                _errorRoot.SetActive(true);

                if (bundleState.CurrentStatus == Bundles.AirplaneBundleState.Status.ErrorNoInternetConnection)
                {
                    _errorNoConnectionLabel.SetActive(true);
                    _errorDownloadLabel.SetActive(false);
                }
                else
                {
                    _errorNoConnectionLabel.SetActive(false);
                    _errorDownloadLabel.SetActive(true);
                }

                noErrors = false;
                break;
            }
        }

        if (noErrors)
        {
            // With nothing to measure, for example no planes tracked, the bar shows full.
            _progressBar.value = totalSize == 0 ? 1.0f : (float) readySize / totalSize;

            _progressLabel.text = FormatBytes(readySize, totalSize);

            _progressRoot.SetActive(true);
            _errorRoot.SetActive(false);
        }
        else
        {
            _progressRoot.SetActive(false);
        }

        _root.SetActive(true);
    }

    string FormatBytes(long ready, long total)
    {
        if (ready < 0 || total < 0)
        {
            return string.Empty;
        }

        // Units switch at half of the next unit: below 512 B the sizes are shown in bytes and
        // below 512 KB in KB, so 150000 of 300000 bytes reads "146.48 / 293.0 KB".
        if (total < 512)
        {
            return string.Format("{0} / {1} B", ready, total);
        }

        if (total < 512 * 1024)
        {
            return string.Format("{0:0.00} / {1:0.0} KB", ready / 1024.0, total / 1024.0);
        }

        // Integer division drops the sub-KB part before the MB step; 10485760 bytes becomes 10240
        // KB and reads "10.0 MB". Totals of 512 MB or more fall through to GB.
        ready = ready / 1024;
        total = total / 1024;

        if (total < 512 * 1024)
        {
            return string.Format("{0:0.00} / {1:0.0} MB", ready / 1024.0, total / 1024.0);
        }

        ready = ready / 1024;
        total = total / 1024;

        return string.Format("{0:0.00} / {1:0.00} GB", ready / 1024.0, total / 1024.0);
    }
}
