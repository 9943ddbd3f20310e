using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
//Class for useful methods needed in the game.
public static class Utility {

    //Wraps a number around the range [min,max]: below min it becomes max, above max it becomes min, otherwise it is returned unchanged.
    public static int Revolution(int num, int min, int max) {
        // Only wraps by one step: any value below min gives max and above max gives min, e.g. (-1,
        // 0, 4) gives 4 and (9, 0, 4) gives 0.
        if (num < min)
        {
            num = max;
            return num;
        }
        if (num > max)
        {
            num = min;
            return num;
        }

        return num;
    }

	//Changes the layer of the Transform and all its children recursively.
    public static void SetLayer(this Transform whichTransform, int layer)
    {
        whichTransform.gameObject.layer = layer;

        foreach (Transform transformChild in whichTransform) {
                transformChild.SetLayer(layer);
        }
    }
}
}
