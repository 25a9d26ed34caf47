// HUDContainer is the older name of HUDContainerSimple.
global using HUDContainer = Velravan.SimpleHUD.HUDContainerSimple;
