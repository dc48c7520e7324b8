/*
 * Keeps the highlight colours of the triangle, square and pentagon shapes in step with the local
 * player's current shape. SetLocalPlayer stores that player and subscribes to its shape changes.
 * On each change every shape gets a colour from ChoiceColor, for both the player and the block
 * materials. RefreshColor then tweens that colour onto the shared material, which recolours every
 * renderer using it at once. The class also keeps three rows of twinkle materials that players
 * take and return through AssignTwinkleMaterial and ReleaseTwinkleMaterial.
 */
using UnityEngine;
using System.Collections; // for IEnumerator
using System.Collections.Generic; // for List<>()
using DG.Tweening; // for ssetting color behavior/intermediary colors
using UnityEngine.Networking;

namespace FIX.Zendano
{
    /// <summary>
    /// Meant as one live component reached through Instance; the static twinkle methods and
    /// DataManager-style callers depend on it.
    /// </summary>
    public class ColorChangerManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by a non-server Awake, so on a server it stays null and the static twinkle
        /// methods do nothing.
        /// </summary>
        private static ColorChangerManager instance;

        /// <summary>
        /// Gates colouring: RefreshColor and ChoiceColor do nothing useful until SetLocalPlayer has
        /// filled it.
        /// </summary>
        protected IShape __mainShape;

        /// <summary>
        /// One running colour tween per shape index (0 triangle, 1 square, 2 pentagon), kept so a
        /// new change can kill the old tween first.
        /// </summary>
        private Tweener[] arrBlockTweenerChangeColor;
        private Tweener[] arrPlayerTweenerChangeColor;

        public BaseBlock triangleBlock;
        public BaseBlock squareBlock;
        public BaseBlock pentagonBlock;

        /// <summary>
        /// Shared materials of the block prefabs, in the same triangle, square, pentagon index
        /// order as the tweener arrays; tweening these changes every block using them.
        /// </summary>
        private Material[] arrSharedBlockColorChangerMaterial;

        public BasePlayer basePlayer;

        /// <summary>
        /// Player counterparts of the block materials, one per shape, in the same index order.
        /// </summary>
        private Material[] arrSharedPlayerColorChangerMaterial;

        public Material sampleMarkerColorMaterial;
        /// <summary>
        /// Per-shape copies of the sample material, so each shape's marker colour can differ; set
        /// instantly, without a tween.
        /// </summary>
        public Material[] arrSharedMarkerColorMaterial;

        public Material sampleTwinkleMaterial;
        /// <summary>
        /// Three rows, one per shape index, of 80 pooled materials each, handed out one per
        /// renderer so that separate players don't share twinkle state.
        /// </summary>
        private TwinkleMaterialContainer[][] arrSharedTwinkleMaterial;
        private class TwinkleMaterialContainer
        {
            public bool isUse;
            public Material twinkleMaterial;
        }

        public static ColorChangerManager Instance
        {
            get => instance;
        }


        void Awake()
        {
            // A server has no visuals to recolour, so it skips all setup. The arrays then stay
            // null and RefreshColor would throw if it were ever reached.
            if (NetworkManager.singleton && NetworkManagerController.IsServer)
            {
                return;
            }

            // Destroy here removes the earlier component, not its GameObject, and the newest Awake
            // becomes Instance.
            if (instance != null)
            {
                Destroy(instance);
            }
            instance = this;


            // Index 0, 1, 2 must stay triangle, square, pentagon, because RefreshColor indexes
            // these arrays by (int)EShapeType.
            arrSharedBlockColorChangerMaterial = new Material[3];

            arrSharedBlockColorChangerMaterial[0] = triangleBlock.ColorChangerRenderer.sharedMaterial;
            arrSharedBlockColorChangerMaterial[1] = squareBlock.ColorChangerRenderer.sharedMaterial;
            arrSharedBlockColorChangerMaterial[2] = pentagonBlock.ColorChangerRenderer.sharedMaterial;

            arrSharedPlayerColorChangerMaterial = new Material[3];

            arrSharedPlayerColorChangerMaterial[0] = basePlayer.ColorChangerTriangleRenderer.sharedMaterial;
            arrSharedPlayerColorChangerMaterial[1] = basePlayer.ColorChangerSquareRenderer.sharedMaterial;
            arrSharedPlayerColorChangerMaterial[2] = basePlayer.ColorChangerPentagonRenderer.sharedMaterial;

            arrSharedMarkerColorMaterial = new Material[3];
            arrSharedMarkerColorMaterial[0] = new Material(sampleMarkerColorMaterial);
            arrSharedMarkerColorMaterial[1] = new Material(sampleMarkerColorMaterial);
            arrSharedMarkerColorMaterial[2] = new Material(sampleMarkerColorMaterial);

            arrBlockTweenerChangeColor = new Tweener[3];
            arrPlayerTweenerChangeColor = new Tweener[3];

            arrSharedTwinkleMaterial = new TwinkleMaterialContainer[3][];

            // 3 rows of 80 gives 240 material copies made up front; a row's 81st request finds no
            // free slot.
            for(int i1=0;i1<3;++i1)
            {
                arrSharedTwinkleMaterial[i1] = new TwinkleMaterialContainer[80];
                for (int i2 = 0; i2 < arrSharedTwinkleMaterial[i1].Length; ++i2)
                {
                    arrSharedTwinkleMaterial[i1][i2] = new TwinkleMaterialContainer
                    {
                        isUse = false,
                        twinkleMaterial = new Material(sampleTwinkleMaterial)
                    };
                }
            }
        }

        /// <summary>
        /// Shader property that the DOColor tweens animate.
        /// </summary>
        private static string strPropertyColorName = "_Color";

        /// <summary>
        /// Sets __mainShape before calling OnChangeShapeType, since RefreshColor returns early
        /// while it is null. The direct call colours everything at once instead of waiting for the
        /// player's first shape change.
        /// </summary>
        public void SetLocalPlayer(BasePlayer player)
        {
            __mainShape = player;
            player.EventChangeShapeType += OnChangeShapeType;

            OnChangeShapeType(player.ShapeType);
        }

        /// <summary>
        /// Kills live tweens so none keep writing to the shared materials after this component is
        /// gone, then drops the references.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();

            if (arrBlockTweenerChangeColor != null)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (arrBlockTweenerChangeColor[i] != null)
                    {
                        arrBlockTweenerChangeColor[i].Kill();
                    }
                }
            }
            arrBlockTweenerChangeColor = null;


            if (arrPlayerTweenerChangeColor != null)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (arrPlayerTweenerChangeColor[i] != null)
                    {
                        arrPlayerTweenerChangeColor[i].Kill();
                    }
                }
            }
            arrPlayerTweenerChangeColor = null;

            arrSharedBlockColorChangerMaterial = null;
            arrSharedPlayerColorChangerMaterial = null;
            arrSharedMarkerColorMaterial = null;
            arrSharedTwinkleMaterial = null;
            __mainShape = null;
        }

        /// <summary>
        /// Refreshes both block and player colours for each of the three shapes against the new
        /// base shape. The cast from i relies on shape values 0 to 2.
        /// </summary>
        public void OnChangeShapeType(EShapeType shapeType)
        {
            for (int i = 0; i < 3; ++i)
            {
                RefreshColor(false, shapeType, (EShapeType)i);
                RefreshColor(true, shapeType, (EShapeType)i);
            }
        }

        /// <summary>
        /// Picks the colour and starts a 0.3 second tween toward it on the shared material for
        /// otherType. Any earlier tween on that slot is killed first so two tweens can't fight over
        /// the colour. For players the marker material jumps to the final colour at once.
        /// </summary>
        public void RefreshColor(bool isPlayer, 
                                 EShapeType baseType,
                                 EShapeType otherType)
        {
            // A disabled manager leaves the colours as they are.
            if (!enabled)
            {
                return;
            }
            if (__mainShape == null)
            {
                return;
            }

            Color targetColor = ChoiceColor(isPlayer, baseType, otherType);

            if (isPlayer)
            {
                arrPlayerTweenerChangeColor[(int)otherType].Kill();
                arrPlayerTweenerChangeColor[(int)otherType] = arrSharedPlayerColorChangerMaterial[(int)otherType].DOColor(targetColor, strPropertyColorName, 0.3f);
                arrSharedMarkerColorMaterial[(int)otherType].color = targetColor;
            }
            else
            {
                arrBlockTweenerChangeColor[(int)otherType].Kill();
                arrBlockTweenerChangeColor[(int)otherType] = arrSharedBlockColorChangerMaterial[(int)otherType].DOColor(targetColor, strPropertyColorName, 0.3f);
            }
        }


        /// <summary>
        /// Maps the pair (local shape, other shape) to a colour in a cycle. The same shape gives
        /// the normal colour. Triangle to square, square to pentagon and pentagon to triangle give
        /// the eat colour. The reverse of each gives the enemy colour. For example, base Square
        /// with other Pentagon returns playerEatColor for players and eatPunchScaleColor for
        /// blocks. A None base, or any other value, yields dummyColor.
        /// </summary>
        public Color ChoiceColor(bool isPlayer,
                                 EShapeType baseType, EShapeType otherType)
        {
            if (__mainShape == null)
            {
                return DataManager.C.dummyColor;
            }

            Color targetColor = DataManager.C.dummyColor;

            // Player branch uses the player* colours; the block branch below uses the same pattern
            // with the *PunchScaleColor set.
            if (isPlayer)
            {
                switch (baseType)
                {
                    case EShapeType.Triangle:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.playerNormalColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.playerEatColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.playerEnemyColor;
                                break;
                        }
                        break;

                    case EShapeType.Square:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.playerEnemyColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.playerNormalColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.playerEatColor;
                                break;
                        }
                        break;

                    case EShapeType.Pentagon:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.playerEatColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.playerEnemyColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.playerNormalColor;
                                break;
                        }
                        break;

                    case EShapeType.None:
                        targetColor = DataManager.C.dummyColor;
                        break;
                }
            }
            else
            {
                // Block branch: same cycle as above, with the punch-scale colours.
                switch (baseType)
                {
                    case EShapeType.Triangle:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.normalPunchScaleColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.eatPunchScaleColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.enemyPunchScaleColor;
                                break;
                        }
                        break;

                    case EShapeType.Square:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.enemyPunchScaleColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.normalPunchScaleColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.eatPunchScaleColor;
                                break;
                        }
                        break;

                    case EShapeType.Pentagon:
                        switch (otherType)
                        {
                            case EShapeType.Triangle:
                                targetColor = DataManager.C.eatPunchScaleColor;
                                break;

                            case EShapeType.Square:
                                targetColor = DataManager.C.enemyPunchScaleColor;
                                break;

                            case EShapeType.Pentagon:
                                targetColor = DataManager.C.normalPunchScaleColor;
                                break;
                        }
                        break;

                    case EShapeType.None:
                        targetColor = DataManager.C.dummyColor;
                        break;
                }
            }

            return targetColor;
        }

        /// <summary>
        /// Hands out the first free twinkle material of each row i to target.arrTwinkleRenderer[i],
        /// so each shape renderer gets one of its own.
        /// </summary>
        public static void AssignTwinkleMaterial(BasePlayer target)
        {
            // Rows are walked in order, so target.arrTwinkleRenderer needs at least one renderer
            // per row, three in all.
            if (instance)
            {
                TwinkleMaterialContainer[][] arrTargetContainer = instance.arrSharedTwinkleMaterial;

                for (int i=0;i<arrTargetContainer.Length;++i)
                {
                    for (int j=0;j<arrTargetContainer[i].Length;++j)
                    {
                        // When every slot of a row is in use, that renderer is left as it is.
                        if (arrTargetContainer[i][j].isUse == false)
                        {
                            target.arrTwinkleRenderer[i].sharedMaterial = arrTargetContainer[i][j].twinkleMaterial;
                            arrTargetContainer[i][j].isUse = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each row, finds the pooled material that the renderer holds, clears the renderer and
        /// marks the slot free. A renderer holding no pooled material leaves every slot unchanged.
        /// </summary>
        public static void ReleaseTwinkleMaterial(BasePlayer target)
        {
            if (instance)
            {
                TwinkleMaterialContainer[][] arrTargetContainer = instance.arrSharedTwinkleMaterial;

                for (int i = 0; i < arrTargetContainer.Length; ++i)
                {
                    for (int j = 0; j < arrTargetContainer[i].Length; ++j)
                    {
                        // Compares by reference, so only the exact material handed out by
                        // AssignTwinkleMaterial matches.
                        if (arrTargetContainer[i][j].twinkleMaterial == target.arrTwinkleRenderer[i].sharedMaterial)
                        {
                            target.arrTwinkleRenderer[i].sharedMaterial = null;
                            arrTargetContainer[i][j].isUse = false;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// None has no marker and returns null; any other shape indexes the marker array by its
        /// numeric value.
        /// </summary>
        public Material GetSharedMarkerMaterial(EShapeType shapeType)
        {
            if(shapeType == EShapeType.None)
            {
                return null;
            }

            return arrSharedMarkerColorMaterial[(int)shapeType];
        }
    }//End of class: ColorChangerManager

}
