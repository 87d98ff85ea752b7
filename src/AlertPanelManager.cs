/*
 * Shows short-lived alerts on clients and reuses pooled panels instead of creating one per alert.
 * On non-server instances, Start fills two pools of twenty inactive panels, one for item-received
 * alerts and one for generic text alerts. It then starts a coroutine that every half second
 * returns expired panels to their pool. The alert methods first look for an active panel with the
 * same hash and extend it. Otherwise they take a panel from the pool, and the alert is dropped
 * when that pool is empty. _activeAlerts is the state shared by the alert methods and the expiry
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;
using uLink;
using Network = uLink.Network;

public class AlertPanelManager : Singleton<AlertPanelManager>
{
    /// <summary>
    /// Seconds an alert stays visible after it was shown or last extended.
    /// </summary>
    public float AlertShowTime = 5f;
    private readonly Queue<ItemReceivedAlertPanel> _itemAlertsPool;
    private readonly Queue<GenericAlertPanel> _genericAlertsPool;
    /// <summary>
    /// Panels currently on screen, searched one by one by AlertHash so that repeated alerts merge.
    /// </summary>
    private readonly List<BaseAlert> _activeAlerts;

    public GameObject ItemReceivedAlertPanel;
    public GameObject GenericTextPanel;

    private RectTransform _rectTransform;

    public AlertPanelManager()
    {
        _activeAlerts = new List<BaseAlert>();
        _itemAlertsPool = new Queue<ItemReceivedAlertPanel>();
        _genericAlertsPool = new Queue<GenericAlertPanel>();
    }

    public void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Pools are filled only on clients; on the server both stay empty, so neither alert method
        // ever shows a panel there.
        if (!Network.isServer)
        {
            for (var i = 0; i < 20; i++)
            {
                var go = Instantiate(ItemReceivedAlertPanel).GetComponent<ItemReceivedAlertPanel>();
                go.transform.SetParent(_rectTransform);
                _itemAlertsPool.Enqueue(go);
                go.gameObject.SetActive(false);
            }
            for (var i = 0; i < 20; i++)
            {
                var go = Instantiate(GenericTextPanel).GetComponent<GenericAlertPanel>();
                go.transform.SetParent(_rectTransform);
                _genericAlertsPool.Enqueue(go);
                go.gameObject.SetActive(false);
            }
        }

        StartCoroutine(ExpireAlerts());
    }

    private IEnumerator ExpireAlerts()
    {
        while (true)
        {
            // Any exception during the sweep is swallowed so the coroutine keeps looping.
            try
            {
                for (var i = 0; i < _activeAlerts.Count; i++)
                {
                    if (_activeAlerts[i].ExpireTime < Time.time)
                    {
                        BaseAlert removedItem = _activeAlerts[i];
                        removedItem.gameObject.SetActive(false);
                        // Removing at index i shifts the next alert into slot i, which this pass
                        // then steps over; it is checked on the next pass half a second later.
                        _activeAlerts.Remove(removedItem);
                        // The concrete type decides which pool the panel returns to; a BaseAlert
                        // of neither type is deactivated and not pooled.
                        ItemReceivedAlertPanel item = removedItem as ItemReceivedAlertPanel;
                        if (item != null)
                        {
                            _itemAlertsPool.Enqueue(item);
                        }
                        else
                        {
                            GenericAlertPanel panel = removedItem as GenericAlertPanel;
                            if (panel != null)
                            {
                                _genericAlertsPool.Enqueue(panel);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            yield return new WaitForSeconds(.5f);
        }
    }

    public void ItemReceivedAlert(IItem item, int count)
    {
        // Item alerts are keyed as "ITEM_" plus the id, so id 42 gives "ITEM_42" and repeated
        // receipts of one item stack on one panel.
        var itemIdHash = "ITEM_" + item.ItemId;
        BaseAlert alertItem;
        if (TryGetAlert(itemIdHash, out alertItem))
        {
            ItemReceivedAlertPanel selectedPanel = (ItemReceivedAlertPanel) alertItem;
            selectedPanel.AddItem(count);
            selectedPanel.ExpireTime = Time.time + AlertShowTime;
        }
        else if (_itemAlertsPool.Count > 0)
        {
            ItemReceivedAlertPanel panel = _itemAlertsPool.Dequeue();
            panel.SetItem(item, count);
            _activeAlerts.Add(panel);
            panel.ExpireTime = Time.time + AlertShowTime;
            panel.gameObject.SetActive(true);
            panel.AlertHash = itemIdHash;
        }
    }

    public void GenericTextAlert(string text)
    {
        BaseAlert alertItem;
        // Generic alerts use the text itself as the key, so the same message arriving again raises
        // the counter on the existing panel instead of opening a second one.
        if (TryGetAlert(text, out alertItem))
        {
            GenericAlertPanel selectedPanel = (GenericAlertPanel) alertItem;
            selectedPanel.AddItem();
            selectedPanel.ExpireTime = Time.time + AlertShowTime;
        }
        else if (_genericAlertsPool.Count > 0)
        {
            GenericAlertPanel panel = _genericAlertsPool.Dequeue();
            panel.SetItem(text);
            _activeAlerts.Add(panel);
            panel.ExpireTime = Time.time + AlertShowTime;
            panel.gameObject.SetActive(true);
            panel.AlertHash = text;
        }
    }

    /// <summary>
    /// Returns the first active alert whose hash equals the key by ordinal string comparison; when
    /// none matches, it returns false and sets alert to null.
    /// </summary>
    private bool TryGetAlert(string alertHash, out BaseAlert alert)
    {
        for (var i = 0; i < _activeAlerts.Count; i++)
        {
            if (_activeAlerts[i].AlertHash == alertHash)
            {
                alert = _activeAlerts[i];
                return true;
            }
        }
        alert = null;
        return false;
    }
}
