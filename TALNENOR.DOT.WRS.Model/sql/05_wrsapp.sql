-- TALNENOR.DOT.WRS.Model: WRSApp's lists. ShowAll adds the hidden rows (RcdState other than 1).
DROP PROCEDURE IF EXISTS p_GetAllBidCategories;
DROP PROCEDURE IF EXISTS p_GetAllBuyers;

DELIMITER //

CREATE PROCEDURE p_GetAllBidCategories(IN ShowAll BOOLEAN)
BEGIN
  SELECT b.BidCategory_ID, b.Name, b.Description, b.RcdState
  FROM BidCategory b WHERE IFNULL(ShowAll, 0) OR b.RcdState = 1 ORDER BY b.Name;
END //

CREATE PROCEDURE p_GetAllBuyers(IN ShowAll BOOLEAN)
BEGIN
  SELECT b.Buyer_ID, b.Name, b.RcdState
  FROM Buyer b WHERE IFNULL(ShowAll, 0) OR b.RcdState = 1 ORDER BY b.Name;
END //

DELIMITER ;
