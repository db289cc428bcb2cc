// Stands in for the Unity engine: GeometryUtility, the camera frustum test, as real geometry.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; each normal points into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // Corners come from the camera's settings, so a projectionMatrix set by a script is
            // ignored here, whereas Unity builds the planes from the camera's projection matrix.
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0, 0, n)), nbr = camera.ViewportToWorldPoint(new Vector3(1, 0, n));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0, 1, n)), ntr = camera.ViewportToWorldPoint(new Vector3(1, 1, n));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0, 0, f)), fbr = camera.ViewportToWorldPoint(new Vector3(1, 0, f));
            Vector3 ftl = camera.ViewportToWorldPoint(new Vector3(0, 1, f)), ftr = camera.ViewportToWorldPoint(new Vector3(1, 1, f));
            Vector3 center = (nbl + ntr + fbl + ftr) * 0.25f;
            return new[]
            {
                Inward(nbl, fbl, ftl, center), Inward(nbr, ntr, ftr, center), Inward(nbl, nbr, fbr, center),
                Inward(ntl, ftl, ftr, center), Inward(nbl, ntl, ntr, center), Inward(fbl, fbr, ftr, center),
            };
        }

        static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
            if (Vector3.Dot(inside - a, normal) < 0f) normal = -normal;
            return new Plane(normal, a);
        }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 far = bounds.center;
                far.x += p.normal.x >= 0 ? bounds.extents.x : -bounds.extents.x;
                far.y += p.normal.y >= 0 ? bounds.extents.y : -bounds.extents.y;
                far.z += p.normal.z >= 0 ? bounds.extents.z : -bounds.extents.z;
                if (p.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }
}
