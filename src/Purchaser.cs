/*
 * Checks the store for the subscription product. Owning it grants the subscription, and a user
 * marked subscribed who no longer owns it loses it. A completed purchase also grants it.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour
{
    public static string subscriptionProductId = "subscription";

    public void InitPurchaser()
    {
        if (AppStore.Owns(subscriptionProductId))
        {
            SceneEditor.Instance.GrantSubscription();
        } else if (SceneEditor.Instance.currentUser.subscribed)
        {
            SceneEditor.Instance.RemoveSubscription();
        }
    }

    public void BuySubscription()
    {
        AppStore.Purchase(subscriptionProductId, bought =>
        {
            if (bought) SceneEditor.Instance.GrantSubscription();
        });
    }
}
