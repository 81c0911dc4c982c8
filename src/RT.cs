/*
 * Blits each rendered frame through mat. After dd() is called, the next render also derives a
 * sibling file path from the first product's texture path and logs whether it exists.
 */
using UnityEngine;
using System.IO;

public class RT : MonoBehaviour
{
    public Material mat;
    private bool run;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void dd()
    {
        this.run = true;
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(src, dest, mat);

        if (this.run)
        {
            // Cleared first, so each dd() call triggers the check on exactly one frame.
            this.run = false;

            var purchase = ZaltaZa.DatabaseManager.SharedManager.products()[0];
            var path = purchase.texturePath;
            // For example, a product of type Foo with id 3 turns ".../Foo_3.png" into
            // ".../budget.pdf".
            path = path.Replace(purchase.GetType().Name + "_" + purchase.id.ToString() + ".png", "budget.pdf");

            Debug.Log("path exists: " + File.Exists(path) + " " + path);
            var texture = new Texture2D(595, 841, TextureFormat.ARGB32, false);
        }
    }
}
