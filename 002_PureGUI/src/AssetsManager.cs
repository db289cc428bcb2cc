/*
 * Puts the given material on the assigned sphere's renderer, then re-resolves that material's
 * shader by name and assigns it when found.
 */
using UnityEngine;


public class AssetsManager : MonoBehaviour
{
    public GameObject sphere;

    public void SetSkyBox(Material mat)
    {
        if (null != sphere)
        {
            sphere.GetComponent<Renderer>().sharedMaterial = mat;

            string shaderName = mat.shader.name;
            Shader newShader = Shader.Find(shaderName);
            if (newShader != null)
            {
                mat.shader = newShader;
            }
        }
    }
}
