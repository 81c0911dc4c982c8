/*
 * Shows one purchasable item as a card: its image scaled to the canvas width, a description, a
 * title and a button that reads OPEN, shows a price or is hidden, depending on purchase and
 * download state. SetParameters must be called before Start. Start reloads the record by id,
 * subscribes to plugin and network purchase events and draws the card; OnDestroy unsubscribes.
 * Store, purchase and download events then update the button, the title and the progress fill for
 * the matching id.
 */
using UnityEngine;
using UnityEngine.UI;
using ZaltaZa;

using Facebook.Unity;

using System.Linq;

public class ProductPanel : MonoBehaviour 
{
	public  LayoutElement	imageLayout;
	public	Image 			image;
	public	Text			titleLabel;
	public	Text			descriptionLabel;
	public  Text			buttonLabel;
	public  Button			buyButton;

    public	Image			progressImage;
	
	/// <summary>
	/// Set by SetParameters, replaced in Start by a fresh lookup and replaced again by a matching
	/// price update.
	/// </summary>
	private ZaltaZa.Purchase	m_purchase;
	private ZaltaZa.User		m_user;
    private float           m_lastPressTime;
    /// <summary>
    /// Starts far below 0, so the first progress report (for example 0) differs by more than 10 and
    /// is logged. One value is shared by all purchase ids.
    /// </summary>
    private int previousProgress		= -100;

    void Start()
	{
		Debug.Log(this.GetType().ToString() + ".Start");
		m_purchase	= ZaltaZa.Purchase.withId(m_purchase.id);
		Debug.Log(this.GetType().ToString() + ".Start purch: " + m_purchase.android_store_id + " " + m_purchase.price );
        m_user      = User.currentUser;

		addIapListeners(); 
		setDisplay();
        // Counts as a press, so OPEN taps in the first 1.5 seconds are ignored.
        m_lastPressTime = Time.time;
	}
	
	void OnDestroy()
	{
		removeIapListeners();
	}
	
	public void SetParameters(ZaltaZa.Purchase purcase)
	{
		Debug.Log(this.GetType().ToString() + ".SetParameters " + purcase.android_store_id + " " + purcase.price  );
		m_purchase = purcase;		
	}
	
	void setDisplay()
	{
		if (m_purchase != null)
		{
            float canvasWidth = NavigationController.Instance.canvasRectTransform.rect.width;

            if (m_purchase.textureExists)
			{
                image.sprite = m_purchase.sprite;			
			}
			
			// Keeps the image aspect ratio at full canvas width: a canvas 1080 wide with a 540x300
			// texture gives 600. Without a stored texture, the sprite already on the Image is
			// measured.
			imageLayout.preferredHeight 	= canvasWidth/image.sprite.texture.width * image.sprite.texture.height;			
			descriptionLabel.text			= m_purchase.description;
            // The font size is 4.8% of the canvas width, so 51 for 1080.
            descriptionLabel.fontSize       = (int)(canvasWidth * 0.048f);
			
			setBuyButton();
		}
	}
	
	void setBuyButton()
	{
		titleLabel.text = m_purchase.title;
		progressImage.gameObject.SetActive(false);
		
		// Decides by matching ids in the current user's purchase list.
		bool bought = ZaltaZa.User.currentUser.purchased_products.Any(u => u.id == m_purchase.id);
		
		// Three states. Bought with the file on disk shows OPEN. Bought without the file hides the
		// button and marks the title as pending download. Not bought shows the price, with the
		// button hidden for a zero price except in the macOS editor.
		if (m_purchase.fileExists && bought)
		{
			Debug.Log(this.GetType() + " setBuyButton 1");
			buttonLabel.text = "OPEN";
			buyButton.gameObject.SetActive(true);
		}
		else if (bought)
		{
			Debug.Log(this.GetType() + " setBuyButton 2");
			buyButton.gameObject.SetActive(false);
			titleLabel.text = "<color=#999999ff>Will Download:</color> " + m_purchase.title;
		}
		else
		{
			Debug.Log(this.GetType() + " setBuyButton 3 " + m_purchase.price);
			buttonLabel.text			= "$" + m_purchase.price;
			buyButton.gameObject.SetActive(m_purchase.price > 0 || Application.platform == RuntimePlatform.OSXEditor);
		}
	}
	
	void Update()
	{
	}
	
	public void purchaseButton_click()
	{		
		Debug.Log("purchaseButton_click");
		
		if (m_purchase.fileExists)
        {                                   
            // Opens are limited to one per 1.5 seconds. The time is taken before the type check,
            // so a type other than program or pdf still starts the wait and opens nothing.
            if ((Time.time - m_lastPressTime) > 1.5f)
            {
                m_lastPressTime = Time.time;
                
                if (m_purchase.type == "program")
                {
                    GalveLioPlugin.SharedManager.OpenPogram(m_purchase.filePath);
                }
                else if (m_purchase.type == "pdf")
                {
                    GalveLioPlugin.SharedManager.OpenPDF(m_purchase.filePath);
                }
            }
		}
		else if (Application.platform != RuntimePlatform.OSXEditor && m_purchase.price > 0)
		{
			// A purchase starts only outside the macOS editor and only for a positive price. The
			// button stays hidden until a failure or download event redraws it.
			buyButton.gameObject.SetActive(false);
			progressImage.gameObject.SetActive(false);
			GalveLioPlugin.SharedManager.PurchaseProduct(m_purchase.android_store_id);
		} 
	}
	
	//**************************************************
	// IAP
	//**************************************************
	private void addIapListeners()
	{	
		GalveLioPluginListener.Instance.OnPurchasePriceUpdated				+= OnPurchasePriceUpdated;	
		GalveLioPluginListener.Instance.OnPurchaseFailed					+= OnPurchaseFailed;
		NetworkManager.Instance.OnPurchaseWillBeDownloaded					+= OnPurchaseWillBeDownloaded;
		NetworkManager.Instance.OnPurchaseDownloadBegun						+= OnPurchaseDownloadBegun;
		NetworkManager.Instance.OnPurchaseDownloadComplete					+= OnPurchaseDownloadComplete;				
		NetworkManager.Instance.OnPurchaseDownloadProgress					+= OnPurchaseDownloadProgress;		
	}
	
	private void removeIapListeners()
	{
		GalveLioPluginListener.Instance.OnPurchasePriceUpdated				-= OnPurchasePriceUpdated;
		GalveLioPluginListener.Instance.OnPurchaseFailed					-= OnPurchaseFailed;
		NetworkManager.Instance.OnPurchaseWillBeDownloaded					-= OnPurchaseWillBeDownloaded;
		NetworkManager.Instance.OnPurchaseDownloadBegun						-= OnPurchaseDownloadBegun;
		NetworkManager.Instance.OnPurchaseDownloadComplete					-= OnPurchaseDownloadComplete;				
		NetworkManager.Instance.OnPurchaseDownloadProgress					-= OnPurchaseDownloadProgress;	
	}

	private void OnPurchaseFailed()
	{
		setBuyButton();
	}
	
	private void OnPurchasePriceUpdated(ZaltaZa.Purchase purchase, float price)
	{
		// Both the id and the store id must match. The button is shown only for a positive price
		// while no download progress is visible.
		if (m_purchase.id == purchase.id && m_purchase.android_store_id == purchase.android_store_id)
		{
			m_purchase						= purchase;
			buttonLabel.text				= "$" + m_purchase.price;
			Debug.Log("update purchase price");
			buyButton.gameObject.SetActive(m_purchase.price > 0 && !progressImage.gameObject.activeSelf);
		}
	}
	
	private void OnPurchaseWillBeDownloaded(int purchaseId)
	{
		Debug.Log(this.GetType() + ".OnPurchaseWillBeDownloaded = " + m_purchase.title + ", " + ( purchaseId == m_purchase.id));
		// Hides both the button and the progress bar for a pending download, and resets the fill
		// so the next download starts empty.
		if (purchaseId == m_purchase.id)
		{
			buyButton.gameObject.SetActive(false);
			progressImage.gameObject.SetActive(false);
			progressImage.fillAmount		= 0;
			titleLabel.text = "<color=#999999ff>Will Download:</color> " + m_purchase.title;
		}
	}
	
	private void OnPurchaseDownloadBegun(int purchaseId)
	{		
		Debug.Log(this.GetType() + ".OnPurchaseDownloadBegun = " + m_purchase.title + ", " + ( purchaseId == m_purchase.id));
		
		if (purchaseId == m_purchase.id)
		{
			buyButton.gameObject.SetActive(false);
			progressImage.gameObject.SetActive(true);
			progressImage.fillAmount		= 0;
		}
	}
	
	private void OnPurchaseDownloadComplete(int purchaseId)
	{
		Debug.Log(this.GetType() + ".OnPurchaseDownloadComplete = " + m_purchase.title + ", " + ( purchaseId == m_purchase.id) + " file exists " + m_purchase.fileExists + " " 
          	+ m_purchase.filePath + " len " + (System.IO.File.Exists(m_purchase.filePath) ? new System.IO.FileInfo(m_purchase.filePath).Length : 0) + " size " + m_purchase.file_size);
        
        // Redraws only when the event matches and the file is now on disk; otherwise the card
        // keeps its download display.
        bool downloadSuccess = (purchaseId == m_purchase.id && m_purchase.fileExists);

		if (downloadSuccess)
		{		
			setBuyButton();
		}
	}
	
	private void OnPurchaseDownloadProgress(int purchaseId, int progress)
	{
        // Logs only when progress moves more than 10 from the last logged value, for any id.
        if (Mathf.Abs(progress - previousProgress) > 10)
        {
            previousProgress = progress;
            Debug.Log(this.GetType() + ".OnPurchaseDownloadProgress: " + progress + ", " + m_purchase.title + ", " + (purchaseId == m_purchase.id));
        }

		if (purchaseId == m_purchase.id)
		{
			if (buyButton.gameObject.activeSelf)
			{
				buyButton.gameObject.SetActive(false);
			}
			if (!progressImage.gameObject.activeSelf)
			{
				progressImage.gameObject.SetActive(true);
			}
			// Checks for the existing Downloading title, so the title is written once per
			// download.
			if (!titleLabel.text.Contains("ownloading"))
			{
				titleLabel.text = "<color=#0000ffff>Downloading:</color> " + m_purchase.title;
			}
			
			// Progress is a percentage: 45 gives a fill of 0.45.
			progressImage.fillAmount = progress/100f;
		}
	}
	
	private void displayMessage(string message)
	{
		setBuyButton();
	}
}
