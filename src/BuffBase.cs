/*
 * Abstract base for buff and debuff effects; it adds nothing to BuffEffect.
 */
using UnityEngine;


// バフ基底クラス
// これを継承してバフ・デバフ効果を実装する
public abstract class BuffBase : BuffEffect {
    protected BuffBase()
        : base()
    {}
}
