using UnityEngine;

/// <summary>
/// These are const, so each value is copied into every use at compile time. Changing a string
/// changes every lookup that uses it.
/// </summary>
public class ItemDefine
{
    public const string ITEM_TICKET_MEAT_ID = "Item_Ticket_Meat";              //- 공개 전장 입장권
    public const string ITEM_TICKET_VS_ID = "Item_Ticket_Vs";                  //- 난투장 입장권
    public const string ITEM_TICKET_KEY_ID = "Item_Ticket_Key";                //- 매칭대기열 입장권
    public const string ITEM_GOLD_ID = "Item_Gold";                            //- 골드
    public const string ITEM_DIAMOND_ID = "Item_Diamond";                      //- 다이아
    public const string ITEM_HONOR_ID = "Item_Honor";                          //- 명예

    public const string ITEM_POTION_HP_ID = "Item_PotionHp";                    //- 포션HP
    public const string ITEM_POTION_SUPER_ARMOR_ID = "Item_PotionSuperArmor";  //- 포션슈퍼아머
    public const string ITEM_PASSIVE_ARMOR_ID = "Item_PassiveArmor";            //- 패시브 방어력
    public const string ITEM_PASSIVE_COOLTIME_ID = "Item_PassiveCooltime";      //- 패시브 쿨타임감소
    public const string ITEM_PASSIVE_EXP_ID = "Item_PassiveExp";                //- 패시브 약초 획득 경험치량
    public const string ITEM_PASSIVE_POWER_ID = "Item_PassivePower";            //- 패시브 공격력

    /// <summary>
    /// Only a prefix, never a complete id on its own. The index is appended with no separator, so
    /// index 31 gives "Item_Weapon_Soulstone31".
    /// </summary>
    public const string ITEM_SOULSTONE_NAME_ID = "Item_Weapon_Soulstone";       //- 소울스톤 ID 은 뒤에 인덱스 숫자가 붙습니다.(거신족 웨폰기준 31번째 index).  Item_Weapon_Soulstone31

    public const string ITEM_LIFETIME_EXP_ID = "Item_Lifetime_Exp";             //- 개인미션 - 평생 누적 경험치 
}
