/*
 * Store panel that asks the store system to refresh its product list when it starts, and destroys
 * its own GameObject when it is closed.
 */
using System.Collections;

using System.Collections.Generic;
using UnityEngine;

public class InAppStoreDisplay : MonoBehaviour
{
	public void Start() 
	{
        InAppStoreSystem.RefreshProductList();
	}
	
    public void OnButtonClose()
    {
        Destroy(gameObject);
    }

    public void OnButtonFreePremmium()
    {
    }

    public void MoreMoneyHandler(IDictionary p_values, bool p_success)
    {
        if (p_success == true) 
        {
        }
        else if (p_values == null)
        {
            // A failure with no values gets a generic message, because there are no code or error
            // entries to read.
            Debug.Log("Failed General error");
        }
        else
        {
            Debug.Log("Failed " + p_values["code"] + p_values["error"]);
        }
    }
}
